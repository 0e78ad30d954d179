// Stand-in for the Android-only third-party libraries: ZXing.Net.Mobile's MobileBarcodeScanner
// (reads the next `scan TEXT` of the host), Supercharge and Facebook shimmer layouts (plain frames),
// Auth0.OidcClient and MSAL (Microsoft.Identity.Client: the members the app calls; the served
// package's desktop build cannot sign in here, and no Microsoft server can be reached): both get
// their id token from the server stand-in (Platform/SignIn.cs).
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Runtime;
using Android.Util;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanner
    {
        public MobileBarcodeScanner() { }

        public static void Initialize(Android.App.Application app) { }

        /// <summary>Opens the scanner screen; the host's `scan TEXT` reads a code, `back` cancels (null).</summary>
        public Task<ZXing.Result> Scan()
        {
            var done = new TaskCompletionSource<ZXing.Result>(TaskCreationOptions.RunContinuationsAsynchronously);
            Device.OpenScanner("barcode scanner (ZXing)", text =>
                done.TrySetResult(text == null ? null : new ZXing.Result(text, null, null, ZXing.BarcodeFormat.QR_CODE)));
            return done.Task;
        }
    }
}

namespace Supercharge
{
    public class ShimmerLayout : Android.Widget.FrameLayout
    {
        public ShimmerLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public void StartShimmerAnimation() { }
    }
}

namespace Facebook.Shimmer
{
    public class ShimmerLayout : Android.Widget.FrameLayout
    {
        public ShimmerLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }
}

namespace Auth0.OidcClient
{
    using IdentityModel.OidcClient;

    public class Auth0ClientOptions
    {
        public string Domain { get; set; }
        public string ClientId { get; set; }
        public string RedirectUri { get; set; }
        public string PostLogoutRedirectUri { get; set; }
        public bool EnableTelemetry { get; set; } = true;
    }

    public interface IAuth0Client
    {
        Task<LoginResult> LoginAsync(object extraParameters = null, CancellationToken cancellationToken = default);
    }

    /// <summary>No browser: LoginAsync gets an id token for the Auth0 provider from the server stand-in.</summary>
    public class Auth0Client : IAuth0Client
    {
        private readonly Auth0ClientOptions _options;

        public Auth0Client(Auth0ClientOptions options) { _options = options; }

        public async Task<LoginResult> LoginAsync(object extraParameters = null, CancellationToken cancellationToken = default)
        {
            try
            {
                var extras = extraParameters as IDictionary<string, string> ?? new Dictionary<string, string>();
                var (token, _) = await SignInStandIn.IdTokenAsync("Auth0", _options.ClientId, extras, cancellationToken).ConfigureAwait(false);
                var result = new LoginResult();
                typeof(LoginResult).GetProperty(nameof(LoginResult.IdentityToken)).SetValue(result, token);
                return result;
            }
            catch (Exception e)
            {
                return new LoginResult(e.Message);
            }
        }
    }

    public sealed class ActivityMediator
    {
        public static ActivityMediator Instance { get; } = new ActivityMediator();

        /// <summary>The browser's redirect; nothing waits for it here.</summary>
        public void Send(string response) { }
    }
}

namespace Microsoft.Identity.Client
{
    /// <summary>MSAL's Android-only hook for the browser activity's result; nothing to continue here.</summary>
    public static class AuthenticationContinuationHelper
    {
        public static void SetAuthenticationContinuationEventArgs(int requestCode, Android.App.Result resultCode, Intent data) { }
    }

    public sealed class PublicClientApplicationBuilder
    {
        private readonly PublicClientApplication _application = new PublicClientApplication();

        public static PublicClientApplicationBuilder Create(string clientId)
        {
            var builder = new PublicClientApplicationBuilder();
            builder._application.ClientId = clientId;
            return builder;
        }

        public PublicClientApplicationBuilder WithRedirectUri(string redirectUri) => this;

        public PublicClientApplicationBuilder WithTenantId(string tenantId)
        {
            _application.TenantId = tenantId;
            return this;
        }

        public IPublicClientApplication Build() => _application;
    }

    public interface IPublicClientApplication
    {
        AcquireTokenInteractiveParameterBuilder AcquireTokenInteractive(IEnumerable<string> scopes);
    }

    /// <summary>No browser: the interactive sign-in gets an id token for the Microsoft provider from the server stand-in.</summary>
    internal sealed class PublicClientApplication : IPublicClientApplication
    {
        public string ClientId { get; set; }
        public string TenantId { get; set; }

        public AcquireTokenInteractiveParameterBuilder AcquireTokenInteractive(IEnumerable<string> scopes) => new AcquireTokenInteractiveParameterBuilder(this);
    }

    public sealed class AcquireTokenInteractiveParameterBuilder
    {
        private readonly PublicClientApplication _application;

        internal AcquireTokenInteractiveParameterBuilder(PublicClientApplication application) { _application = application; }

        public AcquireTokenInteractiveParameterBuilder WithParentActivityOrWindow(Android.App.Activity activity) => this;

        public async Task<AuthenticationResult> ExecuteAsync(CancellationToken cancellationToken = default)
        {
            var extras = new Dictionary<string, string> { ["tenant"] = _application.TenantId };
            var (token, _) = await SignInStandIn.IdTokenAsync("Microsoft", _application.ClientId, extras, cancellationToken).ConfigureAwait(false);
            return new AuthenticationResult(token);
        }
    }

    public class AuthenticationResult
    {
        public AuthenticationResult(string idToken) { IdToken = idToken; }

        public string IdToken { get; }
    }
}
