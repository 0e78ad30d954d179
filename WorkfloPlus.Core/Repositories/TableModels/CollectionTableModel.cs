using Cyriro.Mobile.Application.Support.DataConversion.Json;
using System;
using SQLite;

namespace WorkfloPlus.Core.Repositories.TableModels
{
    /// <summary>
    /// Entity to be stored in sqlite db
    /// </summary>
    public class CollectionTableModel
    {
        /// <summary>
        /// (PK) Unique Id of the collection in platform
        /// </summary>
        [PrimaryKey]
        public string CollectionId { get; set; }

        /// <summary>
        /// The time that the collection was created
        /// </summary>
        public DateTime Created { get; set; }

        /// <summary>
        /// The time that the collection was last updated
        /// </summary>
        public DateTime LastUpdated { get; set; }

        /// <summary>
        /// Name of the collection
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The time the data was last changed
        /// </summary>
        public DateTime DataLastChanged { get; set; }

        /// <summary>
        /// Array of possible header names
        /// </summary>
        [Ignore]
        public string[] HeaderNames
        {
            get
            {
                if (!string.IsNullOrEmpty(HeaderNamesDb))
                {
                    // Header names are kept as a JSON array in HeaderNamesDb because SQLite has no
                    // array column.
                    return new JsonConverter().Deserialize<string[]>(HeaderNamesDb);
                }

                // Both a missing and an empty stored value return null, so callers must check for
                // null.
                return null;
            }
            // Null is written as an empty string, which matches the null check in the getter.
            set => HeaderNamesDb = (value == null) ? string.Empty : new JsonConverter().Serialize(value);
        }

        public string HeaderNamesDb { get; set; }

        /// <summary>
        /// The url to download the collection
        /// </summary>
        public string CsvDownloadUrl { get; set; }
    }
}
