// Stand-in for Google.Android.Material (TabLayout, BottomSheetDialog) and Play Services sign-in
// (Android.Gms.Auth.Api, Android.Gms.Common): tabs are chosen with the host's `item TABS N`;
// Google sign-in returns an id token that the server stand-in issues (Platform/SignIn.cs).
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Google.Android.Material.Tabs
{
    /// <summary>
    /// TabLayout keeps its tabs and the selected tab in fields and tells every registered listener
    /// of each change. It selects the first tab added, and when the selected tab is removed it
    /// selects the tab before it. The sign-in API puts the requested client id and hosted domain
    /// into an intent as extras, then reads the answer's id_token and email extras into a result
    /// that succeeds only when a token is present.
    /// </summary>
    public class TabLayout : ViewGroup
    {
        private readonly List<Tab> _tabs = new List<Tab>();
        private readonly List<IOnTabSelectedListener> _listeners = new List<IOnTabSelectedListener>();
        private Tab _selected;

        public TabLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public interface IOnTabSelectedListener
        {
            void OnTabSelected(Tab tab);
            void OnTabUnselected(Tab tab);
            void OnTabReselected(Tab tab);
        }

        public int TabCount => _tabs.Count;

        public Tab NewTab() => new Tab(this);
        public Tab GetTabAt(int index) => index >= 0 && index < _tabs.Count ? _tabs[index] : null;

        public void AddTab(Tab tab)
        {
            _tabs.Add(tab);
            if (_selected == null) Select(tab);
        }

        public void RemoveTabAt(int position)
        {
            if (position < 0 || position >= _tabs.Count) return;
            var tab = _tabs[position];
            _tabs.RemoveAt(position);
            if (_selected == tab) { _selected = null; if (_tabs.Count > 0) Select(_tabs[Math.Max(0, position - 1)]); }
        }

        /// <summary>
        /// Both colours are ignored, unlike the Material library, which applies them to the tab
        /// labels.
        /// </summary>
        public void SetTabTextColors(int normalColor, int selectedColor) { }
        public void AddOnTabSelectedListener(IOnTabSelectedListener listener) => _listeners.Add(listener);
        public void RemoveOnTabSelectedListener(IOnTabSelectedListener listener) => _listeners.Remove(listener);

        internal void Select(Tab tab)
        {
            var old = _selected;
            _selected = tab;
            foreach (var l in _listeners.ToArray())
            {
                if (old == tab) { l.OnTabReselected(tab); continue; }
                if (old != null) l.OnTabUnselected(old);
                l.OnTabSelected(tab);
            }
        }

        public class Tab : Java.Lang.Object
        {
            private readonly TabLayout _parent;
            internal Tab(TabLayout parent) { _parent = parent; }

            public string Text { get; private set; }
            public int Position => _parent._tabs.IndexOf(this);
            public bool IsSelected => _parent._selected == this;
            public Tab SetText(string text) { Text = text; return this; }
            public void Select() => _parent.Select(this);
        }
    }
}

namespace Google.Android.Material.BottomSheet
{
    public class BottomSheetDialog : global::Android.App.Dialog
    {
        public BottomSheetDialog(Context context) : base(context) { }
    }
}

namespace Android.Gms.Common
{
    public class ConnectionResult : Java.Lang.Object
    {
    }
}

namespace Android.Gms.Common.Apis
{
    public class Api : Java.Lang.Object
    {
        internal Api() { }
    }

    public interface IResultCallback
    {
        void OnResult(Java.Lang.Object result);
    }

    public class GoogleApiClient : Java.Lang.Object
    {
        internal GoogleApiClient() { }

        internal global::Android.Gms.Auth.Api.SignIn.GoogleSignInOptions Options;

        /// <summary>
        /// Starts out connected without any connect call, whereas Play Services reports a client as
        /// disconnected until it has connected.
        /// </summary>
        public bool IsConnected { get; private set; } = true;
        public void Disconnect() => IsConnected = false;
        public void StopAutoManage(AndroidX.Fragment.App.FragmentActivity activity) { }

        public interface IOnConnectionFailedListener
        {
            void OnConnectionFailed(global::Android.Gms.Common.ConnectionResult result);
        }

        public class Builder : Java.Lang.Object
        {
            private readonly GoogleApiClient _client = new GoogleApiClient();
            public Builder(Context context) { }
            public Builder EnableAutoManage(AndroidX.Fragment.App.FragmentActivity activity, IOnConnectionFailedListener listener) => this;
            public Builder AddApi(Api api, global::Android.Gms.Auth.Api.SignIn.GoogleSignInOptions options) { _client.Options = options; return this; }
            public GoogleApiClient Build() => _client;
        }
    }
}

namespace Android.Gms.Auth.Api
{
    public static class Auth
    {
        public static Api.SignIn.IGoogleSignInApi GoogleSignInApi { get; } = new Api.SignIn.GoogleSignInApi();
        public static global::Android.Gms.Common.Apis.Api GOOGLE_SIGN_IN_API { get; } = new global::Android.Gms.Common.Apis.Api();
    }
}

namespace Android.Gms.Auth.Api.SignIn
{
    using global::Android.Gms.Common.Apis;

    public class GoogleSignInOptions : Java.Lang.Object
    {
        internal string ServerClientId, HostedDomain;

        public static GoogleSignInOptions DefaultSignIn { get; } = new GoogleSignInOptions();

        public class Builder : Java.Lang.Object
        {
            private readonly GoogleSignInOptions _options = new GoogleSignInOptions();
            /// <summary>
            /// The given options are not copied and only what later builder calls set is kept,
            /// unlike Play Services, which starts from the passed options.
            /// </summary>
            public Builder(GoogleSignInOptions options) { }
            public Builder RequestIdToken(string serverClientId) { _options.ServerClientId = serverClientId; return this; }
            public Builder RequestEmail() => this;
            public Builder SetHostedDomain(string hostedDomain) { _options.HostedDomain = hostedDomain; return this; }
            public GoogleSignInOptions Build() => _options;
        }
    }

    public class GoogleSignInAccount : Java.Lang.Object
    {
        internal GoogleSignInAccount(string idToken, string email) { IdToken = idToken; Email = email; }
        public string IdToken { get; }
        public string Email { get; }
    }

    public class GoogleSignInResult : Java.Lang.Object
    {
        internal GoogleSignInResult(GoogleSignInAccount account) { SignInAccount = account; }
        public bool IsSuccess => SignInAccount != null;
        public GoogleSignInAccount SignInAccount { get; }
    }

    public interface IGoogleSignInApi : IDisposable
    {
        Intent GetSignInIntent(GoogleApiClient client);
        GoogleSignInResult GetSignInResultFromIntent(Intent data);
        Task SignOut(GoogleApiClient client);
    }

    internal sealed class GoogleSignInApi : Java.Lang.Object, IGoogleSignInApi
    {
        /// <summary>The device answers this intent by asking the server stand-in for an id token.</summary>
        public Intent GetSignInIntent(GoogleApiClient client)
        {
            var intent = new Intent(SignInStandIn.GoogleSignInAction);
            intent.PutExtra("client_id", client?.Options?.ServerClientId);
            intent.PutExtra("hosted_domain", client?.Options?.HostedDomain);
            return intent;
        }

        public GoogleSignInResult GetSignInResultFromIntent(Intent data)
        {
            var token = data?.GetStringExtra("id_token");
            return new GoogleSignInResult(token == null ? null : new GoogleSignInAccount(token, data.GetStringExtra("email")));
        }

        public Task SignOut(GoogleApiClient client) => Task.CompletedTask;
    }
}
