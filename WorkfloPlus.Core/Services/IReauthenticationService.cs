namespace WorkfloPlus.Core.Services
{
    /// <summary>
    /// Contains metadata around local authentication, determines when a user tries to log out.
    /// </summary>
    public interface IReauthenticationService
    {
        /// <summary>
        /// Determines if the user is logging out of the application.
        /// </summary>
        /// <remarks>
        /// There are few cases where this is used: 
        /// - When a user triggers LogOut
        /// - When a user is authenticating it's locally stored AuthContext that may not be valid anymore.
        /// </remarks>
        bool IsLoggingOut { get; set; }
    }
}
