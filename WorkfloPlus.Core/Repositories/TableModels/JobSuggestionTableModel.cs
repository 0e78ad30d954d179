/*
 * SQLite row for a suggested workflow, with Metadata kept as JSON text in MetadataDb under the
 * same rule of null written as an empty string.
 */
using System;
using System.Collections.Generic;
using Cyriro.Mobile.Application.Support.DataConversion.Json;
using SQLite;

namespace WorkfloPlus.Core.Repositories.TableModels
{
    /// <summary>
    /// Suggested workflow row; mirrors Job.JobSuggestionModel. The Id is assigned by the store.
    /// </summary>
    public class JobSuggestionTableModel
    {
        /// <summary>
        /// AutoIncrement makes SQLite assign the key on insert, so a new row's Id stays 0 until it
        /// is inserted.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public string WorkflowTitle { get; set; }

        public Guid WorkflowId { get; set; }

        public double Probability { get; set; }

        public string Reason { get; set; }

        [Ignore]
        public IDictionary<string, string> Metadata
        {
            get => !string.IsNullOrEmpty(MetadataDb) ? new JsonConverter().Deserialize<IDictionary<string, string>>(MetadataDb) : null;
            set => MetadataDb = (value == null) ? string.Empty : new JsonConverter().Serialize(value);
        }

        public string MetadataDb { get; set; }
    }
}
