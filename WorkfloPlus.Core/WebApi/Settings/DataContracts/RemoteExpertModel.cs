/*
 * Remote expert settings: a key, a product name and one string value for each device platform.
 */
namespace WorkfloPlus.Core.WebApi.Settings.DataContracts
{
    public class RemoteExpertModel
    {
        public string Key { get; set; }

        public string ProductName { get; set; }

        public string Android { get; set; }

        public string HMT { get; set; }

        public string Ios { get; set; }
    }
}
