/*
 * Contract for opening a URL externally and reporting whether it launched.
 */
using Android.Content;

namespace Presentation.Droid.Web
{
    public interface IExternalBrowser
    {
        bool LaunchUrl(ContextWrapper contextWrapper, string url);
    }
}
