/*
 * Opens a URL in whichever app handles a view action, after checking both arguments, and reports
 * whether an app was found to launch it.
 */
using Android.Content;
using Android.Net;
using Exception = Cyriro.Mobile.Application.Support.Error.Exception;

namespace Presentation.Droid.Web
{
    public class ExternalBrowser : IExternalBrowser
    {
        public bool LaunchUrl(ContextWrapper contextWrapper, string url)
        {
            Exception.Throw.IfNull(contextWrapper, nameof(contextWrapper));
            Exception.Throw.IfNullOrEmpty(url, nameof(url));

            var intent = new Intent(Intent.ActionView);
            intent.SetData(Uri.Parse(url));

            var launched = false;

            // If no installed activity resolves the intent, nothing is started and false is
            // returned.
            if (intent.ResolveActivity(contextWrapper.PackageManager) != null)
            {
                contextWrapper.StartActivity(intent);
                launched = true;
            }

            return launched;
        }
    }
}
