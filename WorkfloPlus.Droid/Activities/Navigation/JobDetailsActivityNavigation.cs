/*
 * Round-trips a JobDetailsNavigation and an analytics source label through the Intent that opens
 * JobDetailsActivity. Every field is flattened to a string in one Bundle: Guids through ToString,
 * the optional instance id as null when absent, and the metadata dictionary as JSON written with
 * Newtonsoft.Json. The extractor resolves an IDataConverter from the app's Autofac container to
 * read that JSON back, so the container must be built before it runs. It then rebuilds a new
 * JobDetailsNavigation from the strings.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using WorkfloPlus.Core;
using WorkfloPlus.Core.ViewModels.Support;
using Newtonsoft.Json;
using Autofac;
using Cyriro.Mobile.Application.Support.DataConversion;

namespace WorkfloPlus.Droid.Activities.Navigation
{
    public static class JobDetailsActivityNavigation
    {
        private const string BundleJobId = "JobId";
        private const string BundleJobInstanceId = "JobInstanceId";
        private const string BundleScheduledJobId = "ScheduledJobId";
        private const string BundleAnalyticsTrackNavigationFrom = "AnalyticsTrackNavigationFrom";
        private const string BundleTitle = "Title";
        private const string BundleMetadata = "Metadata";

        public static Intent CreateNavigationIntent(string analyticsTrackNavigationFrom, Context packageContext, JobDetailsNavigation jobDetailsNavigation)
        {
            var jobDetailsActivityIntent = new Intent(packageContext, typeof(JobDetailsActivity));

            Bundle bundle = new Bundle();

            bundle.PutString(BundleJobId, jobDetailsNavigation.JobId.ToString());
            // A null JobInstanceId stores a null string, which the extractor treats like an empty
            // one, leaving the property unset.
            bundle.PutString(BundleJobInstanceId, jobDetailsNavigation.JobInstanceId?.ToString());
            bundle.PutString(BundleScheduledJobId, jobDetailsNavigation.ScheduledJobId);
            bundle.PutString(BundleAnalyticsTrackNavigationFrom, analyticsTrackNavigationFrom);
            bundle.PutString(BundleTitle, jobDetailsNavigation.Title);
            // The dictionary is written as JSON here but read back through IDataConverter, so both
            // sides must agree on the JSON shape.
            bundle.PutString(BundleMetadata, JsonConvert.SerializeObject(jobDetailsNavigation.Metadata));

            jobDetailsActivityIntent.PutExtras(bundle);

            return jobDetailsActivityIntent;
        }

        public static void ExtractParametersFromNavigationIntent(Intent intent, out string analyticsTrackNavigationFrom, out JobDetailsNavigation jobDetailsNavigation)
        {
            IDataConverter dataConverter = App.Container.Resolve<IDataConverter>();

            analyticsTrackNavigationFrom = intent.Extras.GetString(BundleAnalyticsTrackNavigationFrom);
            string jobIdStr = intent.Extras.GetString(BundleJobId);
            string jobTitle = intent.Extras.GetString(BundleTitle);
            string jobMetadataStr = intent.Extras.GetString(BundleMetadata);
            string jobInstanceIdStr = intent.Extras.GetString(BundleJobInstanceId, null);
            string scheduledJobId = intent.Extras.GetString(BundleScheduledJobId);

            Cyriro.Mobile.Application.Support.Error.Exception.Throw
                .IfNullOrEmpty(jobIdStr, nameof(jobIdStr));

            // Starts empty, so a missing or empty metadata extra still yields a non-null
            // dictionary.
            Dictionary<string, string> jobMetadata = new Dictionary<string, string>();

            if (!string.IsNullOrEmpty(jobMetadataStr))
            {
                jobMetadata = dataConverter.Deserialize<Dictionary<string, string>>(jobMetadataStr);
            }

            jobDetailsNavigation = new JobDetailsNavigation
            {
                JobId = Guid.Parse(jobIdStr),
                Title = jobTitle,
                Metadata = jobMetadata,
                ScheduledJobId = scheduledJobId
            };

            // Set only when an instance id was written; otherwise JobInstanceId keeps its default.
            if (!string.IsNullOrEmpty(jobInstanceIdStr))
            {
                jobDetailsNavigation.JobInstanceId = Guid.Parse(jobInstanceIdStr);
            }
        }
    }
}
