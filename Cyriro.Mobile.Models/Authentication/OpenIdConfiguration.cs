namespace Cyriro.Mobile.Models.Authentication
{
    public class OpenIdConfiguration
    {
        // Base URL of the WorkfloPlus API.
        public string ServiceBase { get; set; }

        public string HMTDemoEndpoint { get; set; }

        public string HMTRealwearDeviceCodeEntryUrl { get; set; }
    }
}
