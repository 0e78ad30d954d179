using System.Collections.Generic;

namespace WorkfloPlus.Core.WebApi.DynamicUrl.DataContracts
{
    /// <summary>
    /// Body of a dynamic url response: the choices keyed by their id.
    /// </summary>
    public class DynamicUrlResult
    {
        public Dictionary<string, DynamicUrlChoice> Choices { get; set; }
    }
}
