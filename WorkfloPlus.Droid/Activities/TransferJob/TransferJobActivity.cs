/*
 * Shows a list of users to whom a job instance can be transferred. It reads the job id and users
 * from the launching intent, initializes the view model and fills the adapter. A picked user goes
 * to the view model, which drives the flow through this activity's ShowAlert and Navigate
 * callbacks. The confirmation alert and the failure alert both run ConfirmTransferJobAsync.
 * Navigating to the schedule sets an OK result and closes the screen.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.Views;
using AndroidX.AppCompat.Widget;
using AndroidX.RecyclerView.Widget;
using Cyriro.Mobile.Application.Support.Extensions.Droid;
using Presentation.Droid.Alerts;
using WorkfloPlus.Core.LocalizationStrings.TransferJob;
using WorkfloPlus.Core.ViewModels;
using WorkfloPlus.Core.ViewModels.Support;
using WorkfloPlus.Droid.Activities.Navigation;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;
using WorkfloPlus.Core.WebApi.Workflows.DataContracts;
using WorkfloPlus.Core.LocalizationStrings.Generic;
using System.Collections.Generic;

namespace WorkfloPlus.Droid.Activities.TransferJob
{
	[Activity(Theme = "@style/AppTheme", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
	public class TransferJobActivity : BaseActivity<TransferJobViewModel>, INavigator, IHostCapability, IAlert, ITransferJobItemClickListener
	{
		private TransferJobAdapter _adapter;

		protected override void OnCreate(Android.OS.Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			SetContentView(Resource.Layout.transferjob);

			// Registered early so the view model can raise alerts and navigation back through this
			// activity.
			ViewModel.RegisterHostCapability(this);
			ViewModel.TrackViewStartEvent();

			// Phones are locked to portrait; tablets keep free rotation.
			if (!this.IsTablet())
			{
				RequestedOrientation = ScreenOrientation.Portrait;
			}

			var toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
			SetupToolbar(toolbar, true, true, title: TransferJobStrings.Title);

			var recyclerView = FindViewById<RecyclerView>(Resource.Id.users_recyclerview);
			recyclerView.HasFixedSize = true;
			recyclerView.SetLayoutManager(new LinearLayoutManager(this));

			_adapter = new TransferJobAdapter(this);
			recyclerView.SetAdapter(_adapter);

			TransferJobActivityNavigation.ExtractParametersFromNavigationIntent(Intent, out Guid jobInstanceId, out IList<User> users);
			// The view model gets the same job id and user list that the adapter shows.
			ViewModel.Initialize(jobInstanceId, users);

			_adapter.SetUsers(users);
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			// The toolbar's up button closes this screen; the item is still passed to the base
			// handler.
			if (item.ItemId == global::Android.Resource.Id.Home)
			{
				Finish();
			}
			
			return base.OnOptionsItemSelected(item);
		}

		public void ShowAlert(int id)
		{
			// Showing a dialog on an activity that is closing could fail, so alerts are skipped
			// then.
			if (IsFinishing)
				return;

			switch (id)
			{
				case TransferJobViewModel.ConfirmTransferAlertId:
					// The description is formatted with the username of ViewModel.SelectedUser.
					var alert = AlertFactory.GetAlert(this, TransferJobStrings.AssignJob, string.Format(TransferJobStrings.TransferJobDescription, ViewModel.SelectedUser.Username), GenericStrings.Confirm, null, GenericStrings.Cancel,
						async () => await ViewModel.ConfirmTransferJobAsync(), null, null);
					alert.Show();

					break;
				case TransferJobViewModel.TransferFailedAlertId:
					// Retry runs the same confirm call again.
					var failAlert = AlertFactory.GetAlert(this, TransferJobStrings.UnableToTransferJobTitle, TransferJobStrings.UnableToTransferJobDescription, GenericStrings.Retry, null, GenericStrings.Cancel,
						async () => await ViewModel.ConfirmTransferJobAsync(), null, null);
					failAlert.Show();

					break;
			}
		}

		public void Navigate<T>(object navigationObject = null) where T : BaseViewModel
		{
			// Only the schedule target is handled; requests for any other view model type are
			// ignored.
			if (typeof(T) == typeof(ScheduleViewModel))
			{
				SetResult(Result.Ok);
				Finish();
			}
		}

		public void UserSelected(User user)
		{
			ViewModel.TransferJob(user);
		}
	}
}
