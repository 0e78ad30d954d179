/*
 * SQLite row for a job instance. Plain properties are columns, and Metadata is stored as JSON text
 * in MetadataDb. A null value is written as an empty string, and an empty or null column reads
 * back as null.
 */
using System;
using System.Collections.Generic;
using Cyriro.Mobile.Application.Support.DataConversion.Json;
using Cyriro.Mobile.Models.Job;
using SQLite;

namespace WorkfloPlus.Core.Repositories.TableModels
{
    /// <summary>
    /// Job instance row; mirrors JobInstanceModel, with Id holding the JobInstanceId.
    /// </summary>
    public class JobInstanceTableModel
    {
        [PrimaryKey]
        public Guid Id { get; set; }

        [Indexed]
        public Guid JobId { get; set; }

        public Guid JobVersionId { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Indexed so queries filtering by status avoid a full table scan.
        /// </summary>
        [Indexed]
        public JobInstanceStatus Status { get; set; }

        public DateTime CreatedDate { get; set; }

        public DateTime LastUpdatedDate { get; set; }

        public DateTime? ScheduledDate { get; set; }

        public string ScheduledJobId { get; set; }

        public string ScheduledTaskId { get; set; }

        public string ServerJobInstanceId { get; set; }

        public string AbandonReason { get; set; }

        /// <summary>
        /// Set once the instance has been uploaded to the server.
        /// </summary>
        public bool HasSynced { get; set; }

        /// <summary>
        /// Each read deserializes MetadataDb anew, so changes made to the returned dictionary are
        /// stored only after the dictionary is assigned back to this property.
        /// </summary>
        [Ignore]
        public IDictionary<string, string> Metadata
        {
            get => !string.IsNullOrEmpty(MetadataDb) ? new JsonConverter().Deserialize<IDictionary<string, string>>(MetadataDb) : null;
            set => MetadataDb = (value == null) ? string.Empty : new JsonConverter().Serialize(value);
        }

        public string MetadataDb { get; set; }
    }
}
