/*
 * Hands a job instance id and a list of users to TransferJobActivity. The user list is serialized
 * to a string by the IDataConverter resolved from the app's Autofac container and stored beside
 * the id's string form. The extractor resolves the same converter to deserialize the list, so both
 * directions depend on the container being ready.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Autofac;
using Cyriro.Mobile.Application.Support.DataConversion;
using WorkfloPlus.Core;
using WorkfloPlus.Core.WebApi.Workflows.DataContracts;

namespace WorkfloPlus.Droid.Activities.Navigation
{
    public static class TransferJobActivityNavigation
    {
        private const string BundleJobInstanceId = "JobInstanceId";
        private const string BundleUsers = "Users";

        public static Intent CreateNavigationIntent(Context packageContext, Guid jobInstanceId, IList<User> users)
        {
            var transferJobActivityIntent = new Intent(packageContext, typeof(Activities.TransferJob.TransferJobActivity));

            Bundle bundle = new Bundle();

            string usersString = App.Container.Resolve<IDataConverter>().Serialize(users);
            
            bundle.PutString(BundleUsers, usersString);
            bundle.PutString(BundleJobInstanceId, jobInstanceId.ToString());

            transferJobActivityIntent.PutExtras(bundle);

            return transferJobActivityIntent;
        }

        public static void ExtractParametersFromNavigationIntent(Intent intent, out Guid jobInstanceId, out IList<User> users)
        {
            // Expects both extras that CreateNavigationIntent wrote; Guid.Parse throws if the id
            // string is null or malformed.
            jobInstanceId = Guid.Parse(intent.Extras.GetString(BundleJobInstanceId));
            string usersString = intent.Extras.GetString(BundleUsers);
            users = App.Container.Resolve<IDataConverter>().Deserialize<IList<User>>(usersString);
        }
    }
}
