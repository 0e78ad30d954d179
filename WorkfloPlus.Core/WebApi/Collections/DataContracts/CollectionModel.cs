using System;

namespace WorkfloPlus.Core.WebApi.Collections.DataContracts
{
    /// <summary>
    /// A data collection as listed by the server; stored as CollectionTableModel.
    /// </summary>
    public class CollectionModel
    {
        public string CollectionId { get; set; }

        public DateTime Created { get; set; }

        public DateTime LastUpdated { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// When the collection's rows last changed; a later value means the CSV must be fetched again.
        /// </summary>
        public DateTime DataLastChanged { get; set; }

        /// <summary>
        /// Column names, in CSV order.
        /// </summary>
        public string[] HeaderNames { get; set; }

        public string CsvDownloadUrl { get; set; }
    }
}
