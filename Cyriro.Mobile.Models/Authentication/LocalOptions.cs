/*
 * Local sign-in options; the class carries no settings.
 */
namespace Cyriro.Mobile.Models.Authentication
{
    public class LocalOptions
    {
    }
}
