/*
 * Defines the application's settings, each with both a getter and a setter, so an implementation
 * such as AppConfig can be filled in or changed after it is built.
 */
namespace Cyriro.Mobile.Application.Support.Configuration.AppConfig
{
    public interface IAppConfig
    {
        string AnalyticsTrackingId { get; set; }

        string WorkfloPlusClientId { get; set; }

        int HttpRequestCancellationTimeoutInSeconds { get; set; }

        string DefaultAuthenticationApiBaseUrl { get; set; }

        string GoogleServerClientId { get; set; }

        bool DemoModeEnabled { get; set; }

        string MicrosoftClientId { get; set; }

        string Auth0ClientId { get; set;  }

        string Auth0Domain { get; set; }
    }
}
