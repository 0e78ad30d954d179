/*
 * Reads a collection's data as untyped objects from a path.
 */
using System.Collections.Generic;

namespace WorkfloPlus.Core.Repositories
{
    public interface ICollectionFileRepository
    {
        IList<object> GetCollectionData(string collectionPath);
    }
}
