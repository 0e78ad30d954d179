using System.Collections.Generic;
using System.Dynamic;

namespace Cyriro.Mobile.Models.Dynamic
{
    /// <summary>
    /// One row of a collection table, collected column by column.
    /// </summary>
    public class DynamicDataModel
    {
        private readonly List<KeyValuePair<string, string>> _values = new List<KeyValuePair<string, string>>();

        public void Add(string name, string value)
        {
            _values.Add(new KeyValuePair<string, string>(name, value));
        }

        /// <summary>
        /// Returns an ExpandoObject: columns read as dynamic members, as dictionary keys (in
        /// column order) by Handlebars, and as fields by JSON. A repeated name keeps its last value.
        /// </summary>
        public object ConvertToObject()
        {
            IDictionary<string, object> row = new ExpandoObject();
            foreach (var pair in _values)
            {
                row[pair.Key] = pair.Value;
            }

            return row;
        }
    }
}
