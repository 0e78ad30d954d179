using System.Collections.Generic;

namespace WorkfloPlus.Core.MessageTypes
{
    /// <summary>
    /// The items picked on a selection list screen.
    /// </summary>
    public class SelectionListResult
    {
        public IList<string> ResultList { get; set; }
    }
}
