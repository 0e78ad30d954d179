/*
 * A step carrying a single value, several values and resource ids.
 */
namespace Cyriro.TextRenderer.Models
{
    public class SingleStep : BaseStep
    {
        public string Value { get; set; }
        public string[] Values { get; set; }
        public string[] ValueResourceIds { get; set; }
    }
}
