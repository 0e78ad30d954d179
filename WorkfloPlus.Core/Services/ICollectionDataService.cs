using Cyriro.TextRenderer.Data;

namespace WorkfloPlus.Core.Services
{
    /// <summary>
    /// Queries the imported collection tables; it is the collection source the procedure steps use.
    /// </summary>
    public interface ICollectionDataService : ICollectionDataQuery
    {
    }
}
