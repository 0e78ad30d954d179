/*
 * Builds and reads the Android intent that opens InJobActivity for one job instance.
 * CreateNavigationIntent stores the Guid as a string extra under BundleJobInstanceId, and
 * ExtractJobInstanceIdFromNavigationIntent reads that same key back, so both methods must use the
 * same key.
 */
using System;
using Android.Content;
using Android.OS;
using Cyriro.Mobile.Application.Support.Error.Exception;
using WorkfloPlus.Realwear.Activities.InJob;

namespace WorkfloPlus.Realwear.Activities.Navigation
{
    public static class InJobActivityNavigation
    {
        private const string BundleJobInstanceId = "JobInstanceId";

        public static Intent CreateNavigationIntent(Context packageContext, Guid jobInstanceId)
        {
            var intent = new Intent(packageContext, typeof(InJobActivity));
            var bundle = new Bundle();
            // Guid.ToString() gives the default hyphenated format, which Guid.Parse below accepts.
            bundle.PutString(BundleJobInstanceId, jobInstanceId.ToString());
            intent.PutExtras(bundle);

            return intent;
        }

        public static Guid ExtractJobInstanceIdFromNavigationIntent(Intent intent)
        {
            var jobInstanceIdStr = intent.Extras.GetString(BundleJobInstanceId);
            Throw.IfNullOrEmpty(jobInstanceIdStr, nameof(jobInstanceIdStr));
            return Guid.Parse(jobInstanceIdStr);
        }
    }
}
