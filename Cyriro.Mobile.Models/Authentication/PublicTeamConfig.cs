namespace Cyriro.Mobile.Models.Authentication
{
    /// <summary>
    /// A team's public sign-in settings; each non-null options object enables that sign-in.
    /// </summary>
    public class PublicTeamConfig
    {
        public string Name { get; set; }

        public LocalOptions LocalOptions { get; set; }

        public GoogleOptions GoogleOptions { get; set; }

        public AzureOptions AzureOptions { get; set; }

        public Auth0Options Auth0Options { get; set; }
    }
}
