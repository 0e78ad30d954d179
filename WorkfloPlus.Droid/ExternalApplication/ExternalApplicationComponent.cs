using Android.Content;
using WorkfloPlus.Core.ExternalApplication;
using AndroidApplication = Android.App.Application;
using Uri = Android.Net.Uri;

namespace WorkfloPlus.Droid.ExternalApplication
{
    /// <summary>
    /// Another app, named by its package (opened at its launcher screen) or by a uri (opened by
    /// whichever app handles it, e.g. a remote-expert link).
    /// </summary>
    public class ExternalApplicationComponent : IExternalApplicationComponent
    {
        public bool IsAppInstalled(string appPackage, bool isUri)
        {
            return !string.IsNullOrWhiteSpace(appPackage)
                && CreateIntent(appPackage, isUri)?.ResolveActivity(AndroidApplication.Context.PackageManager) != null;
        }

        public void LaunchApp(string appPackage, bool isUri)
        {
            var intent = CreateIntent(appPackage, isUri);
            if (intent == null)
                return;

            // Started from the application context, so the other app runs in its own task.
            intent.AddFlags(ActivityFlags.NewTask);
            AndroidApplication.Context.StartActivity(intent);
        }

        private static Intent CreateIntent(string appPackage, bool isUri)
        {
            return isUri
                ? new Intent(Intent.ActionView, Uri.Parse(appPackage))
                : AndroidApplication.Context.PackageManager.GetLaunchIntentForPackage(appPackage);
        }
    }
}
