using System.Collections.Generic;

namespace WorkfloPlus.Core.WebApi.Collections.DataContracts
{
    /// <summary>
    /// The server's list of collections available to the user.
    /// </summary>
    public class CollectionResponseModel
    {
        public List<CollectionModel> Collections { get; set; }
    }
}
