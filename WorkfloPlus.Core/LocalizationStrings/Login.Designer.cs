// Strongly typed access to Login.resx, embedded as "WorkfloPlus.Core.LocalizationStrings.Login.resources".
namespace WorkfloPlus.Core.LocalizationStrings.Login
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Login
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Login()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    resourceMan = new global::System.Resources.ResourceManager("WorkfloPlus.Core.LocalizationStrings.Login", typeof(Login).Assembly);
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        public static string AccessDenied => ResourceManager.GetString("AccessDenied", resourceCulture);
        public static string AccessDeniedExternal => ResourceManager.GetString("AccessDeniedExternal", resourceCulture);
        public static string AccountLockedMessage => ResourceManager.GetString("AccountLockedMessage", resourceCulture);
        public static string AccountLockedTitle => ResourceManager.GetString("AccountLockedTitle", resourceCulture);
        public static string ActiveFor => ResourceManager.GetString("ActiveFor", resourceCulture);
        public static string AlternativeLoginDividerText => ResourceManager.GetString("AlternativeLoginDividerText", resourceCulture);
        public static string ConnectionError => ResourceManager.GetString("ConnectionError", resourceCulture);
        public static string Continue => ResourceManager.GetString("Continue", resourceCulture);
        public static string EnterAccessCode => ResourceManager.GetString("EnterAccessCode", resourceCulture);
        public static string EnterTeamNamePrompt => ResourceManager.GetString("EnterTeamNamePrompt", resourceCulture);
        public static string ExternalAccountAuthFailedMessage => ResourceManager.GetString("ExternalAccountAuthFailedMessage", resourceCulture);
        public static string IncorrectDetails => ResourceManager.GetString("IncorrectDetails", resourceCulture);
        public static string IncorrectDetailsMessage => ResourceManager.GetString("IncorrectDetailsMessage", resourceCulture);
        public static string IncorrectTeamNameMessage => ResourceManager.GetString("IncorrectTeamNameMessage", resourceCulture);
        public static string Initializing => ResourceManager.GetString("Initializing", resourceCulture);
        public static string InvalidTeamMessage => ResourceManager.GetString("InvalidTeamMessage", resourceCulture);
        public static string InvalidTeamNameURLMessage => ResourceManager.GetString("InvalidTeamNameURLMessage", resourceCulture);
        public static string InvalidTeamTitle => ResourceManager.GetString("InvalidTeamTitle", resourceCulture);
        public static string LoginFailureTitle => ResourceManager.GetString("LoginFailureTitle", resourceCulture);
        public static string LoginPasswordEditTextHint => ResourceManager.GetString("LoginPasswordEditTextHint", resourceCulture);
        public static string LoginServerEditTextHint => ResourceManager.GetString("LoginServerEditTextHint", resourceCulture);
        public static string LoginTimeoutMessage => ResourceManager.GetString("LoginTimeoutMessage", resourceCulture);
        public static string LoginTimeoutTitle => ResourceManager.GetString("LoginTimeoutTitle", resourceCulture);
        public static string LoginUsernameEditTextHint => ResourceManager.GetString("LoginUsernameEditTextHint", resourceCulture);
        public static string NetworkFailure => ResourceManager.GetString("NetworkFailure", resourceCulture);
        public static string NoConnectionTitle => ResourceManager.GetString("NoConnectionTitle", resourceCulture);
        public static string NoExecutePermissionMessage => ResourceManager.GetString("NoExecutePermissionMessage", resourceCulture);
        public static string NoExecutePermissionTitle => ResourceManager.GetString("NoExecutePermissionTitle", resourceCulture);
        public static string NoInternetConnectionMessage => ResourceManager.GetString("NoInternetConnectionMessage", resourceCulture);
        public static string NoNetworkConnectionMessage => ResourceManager.GetString("NoNetworkConnectionMessage", resourceCulture);
        public static string Ok => ResourceManager.GetString("Ok", resourceCulture);
        public static string ServerUrlDialogMessage => ResourceManager.GetString("ServerUrlDialogMessage", resourceCulture);
        public static string ServerUrlDialogTitle => ResourceManager.GetString("ServerUrlDialogTitle", resourceCulture);
        public static string ServerUrlReset => ResourceManager.GetString("ServerUrlReset", resourceCulture);
        public static string ServerUrlSaved => ResourceManager.GetString("ServerUrlSaved", resourceCulture);
        public static string SignIn => ResourceManager.GetString("SignIn", resourceCulture);
        public static string SignInAt => ResourceManager.GetString("SignInAt", resourceCulture);
        public static string SignInFailedMessage => ResourceManager.GetString("SignInFailedMessage", resourceCulture);
        public static string SignInFailedTitle => ResourceManager.GetString("SignInFailedTitle", resourceCulture);
        public static string SigningIn => ResourceManager.GetString("SigningIn", resourceCulture);
        public static string SignInWithAuth0 => ResourceManager.GetString("SignInWithAuth0", resourceCulture);
        public static string SignInWithGoogle => ResourceManager.GetString("SignInWithGoogle", resourceCulture);
        public static string SignInWithMicrosoft => ResourceManager.GetString("SignInWithMicrosoft", resourceCulture);
        public static string StartDemo => ResourceManager.GetString("StartDemo", resourceCulture);
        public static string StoragePermissionDeniedAlertText => ResourceManager.GetString("StoragePermissionDeniedAlertText", resourceCulture);
        public static string TeamRequestTimeoutMessage => ResourceManager.GetString("TeamRequestTimeoutMessage", resourceCulture);
        public static string TeamRequestTimeoutTitle => ResourceManager.GetString("TeamRequestTimeoutTitle", resourceCulture);
        public static string TeamSettingsNoUsernamePasswordLoginMessage => ResourceManager.GetString("TeamSettingsNoUsernamePasswordLoginMessage", resourceCulture);
        public static string TeamSettingsNoUsernamePasswordLoginTitle => ResourceManager.GetString("TeamSettingsNoUsernamePasswordLoginTitle", resourceCulture);
        public static string TokenExpired => ResourceManager.GetString("TokenExpired", resourceCulture);
        public static string UnlinkedExternalUserMessage => ResourceManager.GetString("UnlinkedExternalUserMessage", resourceCulture);
        public static string UnlinkedExternalUserTitle => ResourceManager.GetString("UnlinkedExternalUserTitle", resourceCulture);
        public static string UsernamePasswordPrompt => ResourceManager.GetString("UsernamePasswordPrompt", resourceCulture);
        public static string WelcomeToApp => ResourceManager.GetString("WelcomeToApp", resourceCulture);
    }
}
