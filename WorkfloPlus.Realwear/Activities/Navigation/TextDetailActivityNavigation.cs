using Android.Content;
using Android.OS;

namespace WorkfloPlus.Realwear.Activities.Navigation
{
    /// <summary>
    /// Builds and reads the intent that opens TextDetailActivity: the toolbar title, the heading and
    /// the body (plain text, or an HTML page).
    /// </summary>
    public static class TextDetailActivityNavigation
    {
        private const string BundleTitle = "Title";
        private const string BundleHeading = "Heading";
        private const string BundleBody = "Body";

        public static Intent CreateNavigationIntent(Context packageContext, string title, string heading, string body)
        {
            var intent = new Intent(packageContext, typeof(TextDetailActivity));
            var bundle = new Bundle();
            bundle.PutString(BundleTitle, title);
            bundle.PutString(BundleHeading, heading);
            bundle.PutString(BundleBody, body);
            intent.PutExtras(bundle);
            return intent;
        }

        /// <summary>
        /// A missing body reads as empty, so the screen still shows one (empty) page.
        /// </summary>
        public static void ExtractParametersFromNavigationIntent(Intent intent, out string title, out string heading, out string body)
        {
            title = intent.Extras?.GetString(BundleTitle) ?? string.Empty;
            heading = intent.Extras?.GetString(BundleHeading) ?? string.Empty;
            body = intent.Extras?.GetString(BundleBody) ?? string.Empty;
        }
    }
}
