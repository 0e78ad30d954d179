/*
 * Passes free-text notes into StepNotesActivity and back out as a result, with both Intents using
 * the same key so that one extractor reads either.
 */
using Android.Content;

namespace WorkfloPlus.Droid.Activities.Navigation
{
    public static class StepNotesNavigation
    {
        private const string BundleNotes = "Notes";

        public static Intent CreateNavigationIntent(Context packageContext, string notes)
        {
            var intent = new Intent(packageContext, typeof(StepNotesActivity));
            intent.PutExtra(BundleNotes, notes);
            return intent;
        }

        public static Intent CreateResultNavigationIntent(Context packageContext, string notes)
        {
            // Has no target component; this Intent only carries the edited notes back as a result.
            var intent = new Intent();
            intent.PutExtra(BundleNotes, notes);
            return intent;
        }

        public static string ExtractNotesFromNavigationIntent(Intent intent)
        {
            return intent.GetStringExtra(BundleNotes);
        }
    }
}
