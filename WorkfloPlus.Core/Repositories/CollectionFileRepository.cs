/*
 * Loads a CSV file from a path into a list of dynamic records. It uses CsvHelper with the
 * invariant culture, so parsing does not depend on the device locale.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using CsvHelper;
using Exception = Cyriro.Mobile.Application.Support.Error.Exception;

namespace WorkfloPlus.Core.Repositories
{
    public class CollectionFileRepository : ICollectionFileRepository
    {
        [ExcludeFromCodeCoverage]
        public IList<dynamic> GetCollectionData(string collectionPath)
        {
            Exception.Throw.IfNullOrEmpty(collectionPath, nameof(collectionPath));
            using var streamReader = new StreamReader(collectionPath);
            using var csvReader = new CsvReader(streamReader, CultureInfo.InvariantCulture);
            var result = csvReader.GetRecords<dynamic>();
            // GetRecords is lazy, so ToList must read every row before the using declarations
            // dispose the reader and the file stream.
            return result.ToList();
        }
    }
}
