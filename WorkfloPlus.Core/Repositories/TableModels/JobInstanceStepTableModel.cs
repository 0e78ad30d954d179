/*
 * SQLite row for one step instance, mapped through sqlite-net attributes. Scalar properties are
 * columns. The [Ignore] properties are views over the string columns ending in Db, converted by
 * FromJson and ToJson on every get and set. A getter builds its object from the column on each
 * read. Editing a returned collection in place therefore leaves the row unchanged until the
 * property is assigned again.
 */
using System;
using System.Collections.Generic;
using Cyriro.Mobile.Application.Support.DataConversion.Json;
using Cyriro.Mobile.Models.Approval;
using Cyriro.Mobile.Models.Steps;
using Cyriro.Mobile.Models.TimeEvent;
using SQLite;

namespace WorkfloPlus.Core.Repositories.TableModels
{
    /// <summary>
    /// One visit of a step (loop iterations get a row each); mirrors JobInstanceStepModel, with Id
    /// holding the JobInstanceStepId. Collections and objects are kept as JSON in the *Db columns,
    /// where an empty string stands for null.
    /// </summary>
    public class JobInstanceStepTableModel
    {
        [PrimaryKey]
        public Guid Id { get; set; }

        /// <summary>
        /// An index on this column speeds queries that filter by job instance.
        /// </summary>
        [Indexed]
        public Guid JobInstanceId { get; set; }

        [Indexed]
        public Guid StepId { get; set; }

        public int StepNumber { get; set; }

        public string StepType { get; set; }

        public string StepTitle { get; set; }

        public string StepDescription { get; set; }

        [Indexed]
        public JobInstanceStepStatus StepStatus { get; set; }

        public DateTime Created { get; set; }

        [Indexed]
        public DateTime Updated { get; set; }

        public DateTime? Cancelled { get; set; }

        public DateTime? Completed { get; set; }

        public Guid? PreviousJobInstanceStepId { get; set; }

        public int? LoopIteration { get; set; }

        public string Notes { get; set; }

        public string UserId { get; set; }

        public string UserName { get; set; }

        public Guid? ApprovalId { get; set; }

        public ApprovalStatus? ApprovalStatus { get; set; }

        /// <summary>
        /// Ignored by SQLite; only ValuesDb is stored, and the same pairing holds for every
        /// [Ignore] property below.
        /// </summary>
        [Ignore]
        public string[] Values
        {
            get => FromJson<string[]>(ValuesDb);
            set => ValuesDb = ToJson(value);
        }

        public string ValuesDb { get; set; }

        [Ignore]
        public string[] ValueResourceIds
        {
            get => FromJson<string[]>(ValueResourceIdsDb);
            set => ValueResourceIdsDb = ToJson(value);
        }

        public string ValueResourceIdsDb { get; set; }

        [Ignore]
        public IDictionary<string, string> Metadata
        {
            get => FromJson<IDictionary<string, string>>(MetadataDb);
            set => MetadataDb = ToJson(value);
        }

        public string MetadataDb { get; set; }

        [Ignore]
        public Coordinates Location
        {
            get => FromJson<Coordinates>(LocationDb);
            set => LocationDb = ToJson(value);
        }

        public string LocationDb { get; set; }

        [Ignore]
        public IDictionary<DateTime, TimeEventStatus> TimeEvents
        {
            get => FromJson<IDictionary<DateTime, TimeEventStatus>>(TimeEventsDb);
            set => TimeEventsDb = ToJson(value);
        }

        public string TimeEventsDb { get; set; }

        [Ignore]
        public List<KeyValuePair<string, string>> HierarchyStack
        {
            get => FromJson<List<KeyValuePair<string, string>>>(HierarchyStackDb);
            set => HierarchyStackDb = ToJson(value);
        }

        public string HierarchyStackDb { get; set; }

        /// <summary>
        /// Returns null for both a null and an empty column, so a row written with a null value and
        /// one never written read the same. The class constraint is what allows null as the result.
        /// </summary>
        private static T FromJson<T>(string json) where T : class
        {
            return !string.IsNullOrEmpty(json) ? new JsonConverter().Deserialize<T>(json) : null;
        }

        /// <summary>
        /// Writes string.Empty rather than null for a null value, which FromJson turns back into
        /// null; any other value goes through Serialize.
        /// </summary>
        private static string ToJson<T>(T value) where T : class
        {
            return (value == null) ? string.Empty : new JsonConverter().Serialize(value);
        }
    }
}
