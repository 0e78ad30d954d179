using Android.Content;
using Android.Content.PM;
using WorkfloPlus.Core.ExternalApplication;
using Application = Android.App.Application;
using Uri = Android.Net.Uri;

namespace WorkfloPlus.Realwear.ExternalApplication
{
    /// <summary>
    /// Opens the remote-expert app (by package name) or its web address for a help request.
    /// </summary>
    public class ExternalApplicationComponent : IExternalApplicationComponent
    {
        /// <summary>
        /// A web address can always be opened in the browser; a package must be installed.
        /// </summary>
        public bool IsAppInstalled(string appPackage, bool isUri)
        {
            if (isUri)
            {
                return true;
            }

            try
            {
                return Application.Context.PackageManager.GetPackageInfo(appPackage, 0) != null;
            }
            catch (PackageManager.NameNotFoundException)
            {
                return false;
            }
        }

        public void LaunchApp(string appPackage, bool isUri)
        {
            var intent = isUri
                ? new Intent(Intent.ActionView, Uri.Parse(appPackage))
                : Application.Context.PackageManager.GetLaunchIntentForPackage(appPackage);
            if (intent == null)
            {
                return;
            }

            intent.AddFlags(ActivityFlags.NewTask);
            Application.Context.StartActivity(intent);
        }
    }
}
