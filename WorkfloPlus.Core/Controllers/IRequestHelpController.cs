namespace WorkfloPlus.Core.Controllers
{
	public interface IRequestHelpController
	{
		/// <summary>
		/// Gets if help if enabled
		/// </summary>
		bool IsHelpEnabled { get; }

		/// <summary>
		/// Name shown to the user for the help product.
		/// </summary>
		string RemoteExpertProductName { get; }

        
        /// <summary>
        /// Tells whether the help target is a uri rather than an app package.
        /// </summary>
        bool IsUri { get; }

		/// <summary>
		/// Returns whether help was launched.
		/// </summary>
		bool GetHelp();
	}
}
