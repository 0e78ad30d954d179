/*
 * Holds the application's settings as plain read-write auto-properties behind IAppConfig, with no
 * validation: unset strings stay null, the timeout 0 and demo mode false.
 */
namespace Cyriro.Mobile.Application.Support.Configuration.AppConfig
{
    public class AppConfig : IAppConfig
    {
        public string AnalyticsTrackingId { get; set; }

        public string WorkfloPlusClientId { get; set; }

        /// <summary>
        /// Whole seconds only; fractions can't be expressed, and 0 is what callers see if nothing
        /// assigns it.
        /// </summary>
        public int HttpRequestCancellationTimeoutInSeconds { get; set; }

        public string DefaultAuthenticationApiBaseUrl { get; set; }

        public string GoogleServerClientId { get; set; }

        public bool DemoModeEnabled { get;set; }

        public string MicrosoftClientId { get; set; }

        public string Auth0ClientId { get; set; }

        public string Auth0Domain { get; set; }
    }
}
