using Cyriro.Mobile.Application.Support.DataConversion.Json;
using Cyriro.Mobile.Models.Steps;
using System;
using System.Collections.Generic;
using SQLite;

namespace WorkfloPlus.Core.Repositories.TableModels
{
    /// <summary>
    /// Entity to be persisted in sqlite db
    /// </summary>
    public class ChildStepTableModel
    {
        /// <summary>
        /// (PK) Unique Id of the step in db
        /// </summary>
        [PrimaryKey]
        public Guid Id { get; set; }

        /// <summary>
        /// Id of the job instance step this step was created from
        /// </summary>
        [Indexed]
        public Guid JobInstanceStepId { get; set; }

        /// <summary>
        /// The step id of the child step
        /// </summary>
        [Indexed]
        public Guid StepId { get; set; }

        /// <summary>
        /// The type of the child step
        /// </summary>
        public string StepType { get; set; }

        /// <summary>
        /// The title of the child step
        /// </summary>
        public string StepTitle { get; set; }

        /// <summary>
        /// The description of the child step
        /// </summary>
        public string StepDescription { get; set; }

        /// <summary>
        /// job Instance related to the step
        /// </summary>
        [Indexed]
        public Guid JobInstanceId { get; set; }

        /// <summary>
        /// Status of the step
        /// </summary>
        [Indexed]
        public JobInstanceStepStatus StepStatus { get; set; }

        /// <summary>
        /// Timestamp for when the step was created
        /// </summary>
        public DateTime Created { get; set; }

        /// <summary>
        /// Timestamp for when the step was cancelled, if cancelled
        /// </summary>
        public DateTime? Cancelled { get; set; }

        /// <summary>
        /// Timestamp for when the step was completed, if completed
        /// </summary>
        public DateTime? Completed { get; set; }

        /// <summary>
        /// Timestamp for when the step was last updated
        /// </summary>
        [Indexed]
        public DateTime Updated { get; set; }

        /// <summary>
        /// Array of possible values for the step
        /// </summary>
        [Ignore]
        public string[] Values
        {
            get
            {
                // A null or empty stored string reads back as null, not as an empty array.
                if (!string.IsNullOrEmpty(ValuesDb))
                {
                    return new JsonConverter().Deserialize<string[]>(ValuesDb);
                }

                return null;
            }
            // Null is stored as an empty string, so null survives a save and load cycle. An empty
            // array is saved as JSON text and reads back as an empty array.
            set => ValuesDb = (value == null) ? string.Empty : new JsonConverter().Serialize(value);
        }

        /// <summary>
        /// This is the column SQLite actually stores; Values is ignored and only converts it to and
        /// from JSON.
        /// </summary>
        public string ValuesDb { get; set; }

        /// <summary>
        /// Array of possible value resources for the step
        /// </summary>
        [Ignore]
        public string[] ValueResourceIds
        {
            get
            {
                // As with Values, empty storage maps back to null.
                return (!string.IsNullOrEmpty(ValueResourceIdsDb)) ? new JsonConverter().Deserialize<string[]>(ValueResourceIdsDb) : null;
            }
            // A new JsonConverter is created on every access, so repeated reads deserialize again
            // each time.
            set => ValueResourceIdsDb = (value == null) ? string.Empty : new JsonConverter().Serialize(value);
        }

        public string ValueResourceIdsDb { get; set; }

        /// <summary>
        /// Id of the user that completed the step
        /// </summary>
        public string UserId { get; set; }

        /// <summary>
        /// Name of the user that completed the step
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// Metadata data relevant to the step
        /// </summary>
        [Ignore]
        public IDictionary<string, string> Metadata
        {
            get
            {
                // The dictionary is rebuilt from JSON on every read, so changing the returned
                // instance does not persist. Assign the property again to save changes.
                return (!string.IsNullOrEmpty(MetadataDb)) ? new JsonConverter().Deserialize<IDictionary<string, string>>(MetadataDb) : null;
            }
            // Null is stored as an empty string, which the getter turns back into null.
            set => MetadataDb = (value == null) ? string.Empty : new JsonConverter().Serialize(value);
        }

        /// <summary>
        /// This is the stored JSON column behind Metadata.
        /// </summary>
        public string MetadataDb  { get; set; }
    }
}
