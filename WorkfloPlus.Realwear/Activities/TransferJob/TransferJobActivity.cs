/*
 * Shows a paged list of the users a job can be transferred to, five per page, for voice-driven
 * selection. OnCreate reads the job instance id and the users from the launching intent and hands
 * them to the view model. It then sizes the pages and fills the adapter with the first page. The
 * bottom navigation bar changes the page, which re-slices the view model's users into the adapter
 * and rebuilds the help commands. A row click is passed to the view model, and ShowAlert and
 * Navigate are the callbacks this activity exposes through its interfaces.
 */
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.OS;
using Android.Views;
using AndroidX.AppCompat.Widget;
using AndroidX.RecyclerView.Widget;
using Presentation.Droid.Alerts;
using Cyriro.Mobile.Presentation.RealWear.Controls.ListWithBottomNavigationBar;
using Cyriro.Mobile.Presentation.RealWear.Controls.NavigationBar;
using WorkfloPlus.Core.LocalizationStrings.Generic;
using WorkfloPlus.Core.LocalizationStrings.TransferJob;
using WorkfloPlus.Core.ViewModels;
using WorkfloPlus.Core.ViewModels.Support;
using WorkfloPlus.Core.WebApi.Workflows.DataContracts;
using WorkfloPlus.Realwear.Activities.Navigation;
using Button = Android.Widget.Button;
using Resource = WorkfloPlus.Realwear.Resource;
using TextView = Android.Widget.TextView;


namespace WorkfloPlus.Realwear.Activities.TransferJob
{
    [Activity(Theme = "@style/AppTheme")]
    public class TransferJobActivity : BaseActivity<TransferJobViewModel>, IAlert, IHostCapability, INavigator, ITransferJobItemClickListener
    {
        /// <summary>
        /// Page size for the list. It is also the upper bound of the spoken item range in SetHelp,
        /// and it limits the row indexes the view holder looks up icons for.
        /// </summary>
        private const int MaxUsersPerPage = 5;

        private ListWithBottomNavigationBarControl _listWithBottomNavigationBarControl;
        private TransferJobAdapter _adapter;
        private TextView _labelAssignJob;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.transfer_job_activity);

            ViewModel.RegisterHostCapability(this);
            ViewModel.TrackViewStartEvent();

            var toolbar = FindViewById<Toolbar>(Resource.Id.toolBar);
            SetupToolbar(toolbar, GenericStrings.NavigateBack, TransferJobStrings.Title, GenericStrings.ShowHelp);

            _listWithBottomNavigationBarControl = FindViewById<ListWithBottomNavigationBarControl>(Resource.Id.list_with_bottom_navigation_bar);

            var recyclerView = FindViewById<RecyclerView>(Resource.Id.list_recyclerview);
            recyclerView.HasFixedSize = true;
            recyclerView.SetLayoutManager(new LinearLayoutManager(this));
            recyclerView.OverScrollMode = OverScrollMode.Never;
            _adapter = new TransferJobAdapter(this);
            recyclerView.SetAdapter(_adapter);

            _labelAssignJob = FindViewById<TextView>(Resource.Id.label_assign_job);
            _labelAssignJob.Text = TransferJobStrings.AssignJob;

            // The id and users come only from the intent, so this screen needs them supplied by
            // whoever starts it.
            TransferJobActivityNavigation.ExtractParametersFromNavigationIntent(Intent, out var jobInstanceId,
                out var users);

            // Initialize must run before SetListPages and UpdateList, because both read
            // ViewModel.Users.
            ViewModel.Initialize(jobInstanceId, users);

            // Resets to page 1 before the first UpdateList, so the first slice starts at the first
            // user.
            SetListPages();

            UpdateList();

            SetHelp();
        }

        /// <summary>
        /// Id 1 asks the user to confirm the transfer to ViewModel.SelectedUser. Id 2 reports a
        /// failed transfer and offers a retry. In both cases the positive button runs
        /// ConfirmTransferJobAsync and cancel adds no action; any other id shows nothing.
        /// </summary>
        public void ShowAlert(int id)
        {
            // Skips the dialog once the activity is closing, so no alert is shown over a finishing
            // screen.
            if (IsFinishing) return;

            if (id == 1)
            {
                AlertFactory.GetAlert(this,
                    TransferJobStrings.AssignJob,
                    string.Format(TransferJobStrings.TransferJobDescription, ViewModel.SelectedUser.Username),
                    GenericStrings.Confirm,
                    null,
                    GenericStrings.Cancel,
                    async () => { await ViewModel.ConfirmTransferJobAsync(); },
                    null,
                    null).Show();
            }
            else if (id == 2)
            {
                AlertFactory.GetAlert(this,
                    TransferJobStrings.UnableToTransferJobTitle,
                    TransferJobStrings.UnableToTransferJobDescription,
                    GenericStrings.Retry,
                    null,
                    GenericStrings.Cancel,
                    async () => { await ViewModel.ConfirmTransferJobAsync(); },
                    null,
                    null).Show();
            }
        }

        /// <summary>
        /// Hides the base Navigate. Only a request for ScheduleViewModel is acted on: it returns
        /// Result.Ok to the caller and closes the screen, and any other target is ignored.
        /// </summary>
        public new void Navigate<T>(object navigationObject = null) where T : BaseViewModel
        {
            if (typeof(T) == typeof(ScheduleViewModel))
            {
                SetResult(Result.Ok);
                Finish();
            }
        }

        /// <summary>
        /// Called by the row view holders with the tapped row's user. The interaction is recorded
        /// first, then the choice goes to the view model.
        /// </summary>
        public void ItemClicked(User user)
        {
            OnUserInteraction();
            ViewModel.TransferJob(user);
        }

        protected override void OnStart()
        {
            base.OnStart();

            _listWithBottomNavigationBarControl.OnStart();
            // Subscribed here and removed in OnStop, so the handler is attached once per visible
            // period and not stacked on each restart.
            _listWithBottomNavigationBarControl.OnNavigation += ListWithBottomNavigationBarControl_OnNavigation;
        }

        protected override void OnStop()
        {
            base.OnStop();

            _listWithBottomNavigationBarControl.OnStop();
            _listWithBottomNavigationBarControl.OnNavigation -= ListWithBottomNavigationBarControl_OnNavigation;
        }

        private void ListWithBottomNavigationBarControl_OnNavigation(object sender, NavigationBarEventArgs e)
        {
            OnUserInteraction();

            // Stores the new page before UpdateList, which reads CurrentPageNumber to pick the
            // slice.
            _listWithBottomNavigationBarControl.CurrentPageNumber = e.PageNumber;

            UpdateList();
            SetHelp();
        }

        private void UpdateList()
        {
            // Pages are 1-based. Page 3 skips (3 - 1) * 5 = 10 users and takes up to 5, so with 12
            // users it shows users 11 and 12.
            var users = ViewModel.Users.Skip((_listWithBottomNavigationBarControl.CurrentPageNumber - 1) * MaxUsersPerPage).Take(MaxUsersPerPage).ToList();
            _adapter.SetUsers(users);
        }

        /// <summary>
        /// Stays -1 until SetListPages computes the page count.
        /// </summary>
        private int _maxPages = -1;
        private void SetListPages()
        {
            var usersCount = ViewModel.Users.Count();
            // Ceiling division: 12 users give 12 / 5 = 2 with remainder 2, so 3 pages. 10 users
            // give exactly 2 pages, and no users give 0.
            _maxPages = usersCount / MaxUsersPerPage;
            if (usersCount % MaxUsersPerPage > 0) _maxPages++;
            _listWithBottomNavigationBarControl.CurrentPageNumber = 1;
            _listWithBottomNavigationBarControl.NumPages = _maxPages;
        }

        /// <summary>
        /// Rebuilt after every page change. It combines the fixed commands, the navigation bar's
        /// commands for the current page and, when there are users, the range of selectable rows.
        /// </summary>
        private void SetHelp()
        {
            var helpCommands = new List<string>
            {
                GenericStrings.NavigateBack,
                GenericStrings.RequestHelp
            };

            helpCommands.AddRange(_listWithBottomNavigationBarControl.GetHelpCommandForNavigationBarControl());

            if (ViewModel.Users?.Any() == true)
            {
                helpCommands.Add(string.Format(GenericStrings.SelectItemRange, 1, MaxUsersPerPage));
            }

            SetHelpCommands(helpCommands);
        }

        /// <summary>
        /// Reports Canceled so the caller can tell a back exit from the Ok result set when
        /// navigating to the schedule.
        /// </summary>
        public override void OnBackPressed()
        {
            SetResult(Result.Canceled);
            base.OnBackPressed();
        }
    }
}
