/*
 * SQLite row for a scheduled job, keyed by the string JobId with an index on State. Assigned users
 * are held as JSON text in AssignedUserIdsDb, with null stored as an empty string.
 */
using System;
using System.Collections.Generic;
using Cyriro.Mobile.Application.Support.DataConversion.Json;
using Cyriro.Mobile.Models.Scheduler;
using SQLite;

namespace WorkfloPlus.Core.Repositories.TableModels
{
    /// <summary>
    /// Scheduled job row; mirrors ScheduledJobModel. Its tasks are kept in ScheduledTaskTableModel.
    /// </summary>
    public class ScheduledJobTableModel
    {
        /// <summary>
        /// A string key, unlike the Guid keys of the other table models, so lookups must match its
        /// exact text.
        /// </summary>
        [PrimaryKey]
        public string JobId { get; set; }

        public DateTime Created { get; set; }

        public DateTime? Updated { get; set; }

        [Indexed]
        public ScheduledJobState State { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public bool Priority { get; set; }

        public DateTime? DueByDate { get; set; }

        public string ReportGenerationLink { get; set; }

        /// <summary>
        /// Expiry of ReportGenerationLink as date text (DateTimeOffset.Parse reads it).
        /// </summary>
        public string ReportGenerationLinkExpiresOn { get; set; }

        /// <summary>
        /// Reads back as null, not an empty list, when the column is null or empty. Each read
        /// deserializes anew, so a changed list must be assigned back to be stored.
        /// </summary>
        [Ignore]
        public IList<string> AssignedUserIds
        {
            get => !string.IsNullOrEmpty(AssignedUserIdsDb) ? new JsonConverter().Deserialize<IList<string>>(AssignedUserIdsDb) : null;
            set => AssignedUserIdsDb = (value == null) ? string.Empty : new JsonConverter().Serialize(value);
        }

        public string AssignedUserIdsDb { get; set; }
    }
}
