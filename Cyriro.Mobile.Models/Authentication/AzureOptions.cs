/*
 * Sign-in options holding an optional custom tenant for Azure.
 */
namespace Cyriro.Mobile.Models.Authentication
{
    public class AzureOptions
    {
        public string CustomTenant { get; set; }
    }
}
