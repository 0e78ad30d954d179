/*
 * Carries a job instance id to JobCompleteActivity and back out: the creator writes the Guid as a
 * string into a Bundle under a single key, and the extractor reads it, checks it and parses it.
 */
using System;
using Android.Content;
using Android.OS;

namespace WorkfloPlus.Droid.Activities.Navigation
{
    public static class JobCompleteActivityNavigation
    {
        private const string BundleJobInstanceId = "JobInstanceId";

        public static Intent CreateNavigationIntent(Context packageContext, Guid jobInstanceId)
        {
            var jobCompleteActivityIntent = new Intent(packageContext, typeof(JobCompleteActivity));

            Bundle bundle = new Bundle();

            bundle.PutString(BundleJobInstanceId, jobInstanceId.ToString());

            jobCompleteActivityIntent.PutExtras(bundle);

            return jobCompleteActivityIntent;
        }

        public static Guid ExtractJobInstanceIdFromNavigationIntent(Intent intent)
        {
            // Expects the Bundle written by CreateNavigationIntent; the id string is checked
            // before Guid.Parse, which throws on a null or malformed value.
            string jobInstanceIdStr = intent.Extras.GetString(BundleJobInstanceId);

            Cyriro.Mobile.Application.Support.Error.Exception.Throw
                .IfNullOrEmpty(jobInstanceIdStr, nameof(jobInstanceIdStr));

            return Guid.Parse(jobInstanceIdStr);
        }
    }
}
