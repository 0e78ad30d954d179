/*
 * Packs a job instance id and a list of users into intent extras for TransferJobActivity, and
 * unpacks them on the receiving side. The users are turned into a string by the IDataConverter
 * resolved from App.Container, and read back with the same converter type. Both methods therefore
 * need the container set up first, and they must use matching keys.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Autofac;
using Cyriro.Mobile.Application.Support.DataConversion;
using Cyriro.Mobile.Application.Support.Error.Exception;
using WorkfloPlus.Core;
using WorkfloPlus.Core.WebApi.Workflows.DataContracts;
using WorkfloPlus.Realwear.Activities.TransferJob;

namespace WorkfloPlus.Realwear.Activities.Navigation
{
    public static class TransferJobActivityNavigation
    {
        private const string BundleJobInstanceId = "JobInstanceId";
        private const string BundleUsers = "Users";

        public static Intent CreateNavigationIntent(Context packageContext, Guid jobInstanceId,
            IList<User> users)
        {
            var intent = new Intent(packageContext, typeof(TransferJobActivity));
            var bundle = new Bundle();
            var usersStr = App.Container.Resolve<IDataConverter>().Serialize(users);
            bundle.PutString(BundleUsers, usersStr);
            bundle.PutString(BundleJobInstanceId, jobInstanceId.ToString());
            intent.PutExtras(bundle);

            return intent;
        }

        public static void ExtractParametersFromNavigationIntent(Intent intent, out Guid jobInstanceId,
            out IList<User> users)
        {
            // Parses the string written by CreateNavigationIntent; Guid.Parse throws if that
            // string is null or malformed.
            jobInstanceId = Guid.Parse(intent.Extras.GetString(BundleJobInstanceId));

            var usersStr = intent.Extras.GetString(BundleUsers);
            users = App.Container.Resolve<IDataConverter>().Deserialize<IList<User>>(usersStr);
        }
    }
}
