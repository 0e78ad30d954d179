namespace Cyriro.Mobile.Models.Authentication
{
    /// <summary>
    /// The login service and the login screen name the same outcome differently; each alias
    /// below is the service's name for the outcome the screen handles.
    /// </summary>
    public enum LoginResponse
    {
        Unknown = 0,
        Success = 1,
        Successful = Success,
        Failure = 2,
        GenericFailure = Failure,
        Error = 3,
        Cancelled = 4,
        NetworkFailure = 5,
        NetworkFailed = NetworkFailure,
        ServerConnectFailed = NetworkFailure,
        LoginRequestTimeout = 6,
        ServerFailure = LoginRequestTimeout,
        AccessDenied = 7,
        AccessDeniedExternal = 8,
        InvalidExternalLogin = AccessDeniedExternal,
        InvalidCredentials = 9,
        IncorrectCredentials = InvalidCredentials,
        UserDoesNotExist = 10,
        NoOAuthBinding = UserDoesNotExist,
        UserAccountLocked = 11,
        AccountLocked = UserAccountLocked,
        OnlyExternalAuthSupported = 12,
        TeamAllowsOauth = OnlyExternalAuthSupported,
        UserHasNoPasswordTryOauth = OnlyExternalAuthSupported,
        InvalidTeam = 13,
        UnlinkedExternalUser = 14,
        UnlinkedExternalUserTryPassword = UnlinkedExternalUser,
        ReauthenticationSubjectFailure = 15,
        DifferentUserLoggedIn = ReauthenticationSubjectFailure,
        NoExecutePermission = 16,
        PermissionsLoadFailed = NoExecutePermission
    }
}
