using System.Diagnostics.CodeAnalysis;

namespace WorkfloPlus.Core.Services
{
    /// <summary>
    /// Holds shared logout state; it has no dependencies and does no work of its own.
    /// </summary>
    public class ReauthenticationService : IReauthenticationService
    {
        /// <summary>
        /// Kept parameterless so the container can build it without arguments.
        /// </summary>
        public ReauthenticationService()
        {
        }

        /// <summary>
        /// Gets a value indicating whether if the application is in the middle of a logout operation.
        /// Set when logging out, and unset once logout is complete. This flag will be true even if the user is logged in as offline admin.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public bool IsLoggingOut { get; set; }
    }
}
