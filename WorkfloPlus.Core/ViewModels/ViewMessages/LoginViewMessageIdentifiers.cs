/*
 * Gives the login screen names for the integer alert ids, as compile-time constants so they can
 * serve as switch case labels. Each value must stay equal to the LoginViewModel id in its trailing
 * comment, or that alert falls through the screen's switch. The ids form two bands: 200 to 500 for
 * empty or invalid entry fields, and 602 to 617 for sign-in, network and team outcomes.
 */
namespace WorkfloPlus.Core.ViewModels.ViewMessages
{
    /// <summary>
    /// Names for the alert ids LoginViewModel raises (each equals the AlertId constant named beside
    /// it), for the login screen's switch.
    /// </summary>
    public static class LoginViewMessageIdentifiers
    {
        /// <summary>
        /// The empty-field and invalid-team checks step by 100: 200, 300, 400, 500.
        /// </summary>
        public const int TEAM_NAME_FIELD_UNFILLED = 200; // LoginViewModel.AlertIdNullOrEmptyTeamName
        public const int USERNAME_FIELD_UNFILLED = 300; // LoginViewModel.AlertIdNullOrEmptyUsername
        public const int PASSWORD_FIELD_UNFILLED = 400; // LoginViewModel.AlertIdNullOrEmptyPassword
        public const int TEAM_NAME_INVALID = 500; // LoginViewModel.AlertIdInvalidTeamName
        /// <summary>
        /// The team URL check uses 615, in the 600 band rather than beside TEAM_NAME_INVALID.
        /// </summary>
        public const int TEAM_NAME_URL_INVALID = 615; // LoginViewModel.AlertIdInvalidTeamNameURL
        public const int LOCAL_INVALID_USER_AUTHENTICATION = 611; // LoginViewModel.AlertIdIncorrectCredentials
        public const int USER_AUTHENTICATION_UNSUCCESSFUL = 603; // LoginViewModel.AlertIdAccessDenied
        public const int EXTERNAL_USER_AUTHENTICATION_UNSUCCESSFUL = 604; // LoginViewModel.AlertIdAccessDeniedExternal
        public const int REQUEST_TO_AUTHENTICATION_API_FAILED = 602; // LoginViewModel.AlertIdNetworkFailure
        public const int NO_INTERNET_AVAILABLE_TO_DEVICE = 607; // LoginViewModel.AlertIdCloudInternetConnectionUnavailable
        public const int NO_NETWORK_AVAILABLE_TO_DEVICE = 606; // LoginViewModel.AlertIdOnPremissNetworkConnectionUnavailable
        public const int ACCOUNT_LOCKED = 610; // LoginViewModel.AlertIdUserAccountLocked
        public const int REQUEST_TO_AUTHENTICATION_API_TIMEOUT = 608; // LoginViewModel.AlertIdLoginRequestTimeout
        public const int USERNAME_PASSWORD_MISSING_SETTINGS_CONFIGURATION = 609; // LoginViewModel.AlertIdTeamDoesntSupportPasswordLogin
        public const int TEAM_NOT_ENABLED = 612; // LoginViewModel.AlertIdInvalidTeam
        public const int EXTERNAL_USER_UNKNOWN = 613; // LoginViewModel.AlertIdUnlinkedExternalUser
        public const int TEAM_REQUEST_TIMEOUT = 614; // LoginViewModel.AlertIdTeamRequestTimeout
        /// <summary>
        /// Listed out of numeric order, so a new id must be checked against every value here.
        /// </summary>
        public const int DEVICE_REGISTRATION_FAILURE_NO_EXECUTE_PERMISSION = 617; // LoginViewModel.AlertIdNoExecutePermission
    }
}
