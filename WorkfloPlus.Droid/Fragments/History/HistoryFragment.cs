/*
 * Shows the user's job history, driven by JobHistoryViewModel: a pull-to-refresh list of work
 * summaries, a loading spinner and a no-jobs message. OnCreateView registers the fragment with the
 * view model and builds the views. OnStart initializes the view model once, and OnResume and
 * pull-to-refresh ask it to refresh when no refresh is already running. When the view model
 * reports a new WorkSummaries value, UpdateList runs on the UI thread and picks which of the three
 * states to show. The view model calls back into the fragment to show numbered error alerts and to
 * open the job details screen.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using AndroidX.SwipeRefreshLayout.Widget;
using WorkfloPlus.Core.LocalizationStrings.Generic;
using WorkfloPlus.Core.LocalizationStrings.History;
using WorkfloPlus.Core.ViewModels;
using WorkfloPlus.Core.ViewModels.Support;
using WorkfloPlus.Droid.Activities.Navigation;
using WorkfloPlus.Droid.Fragments;
using ShimmerLayout = Facebook.Shimmer.ShimmerLayout;
using AlertFactory = Presentation.Droid.Alerts.AlertFactory;
using LandingActivity = WorkfloPlus.Droid.Activities.LandingActivity;

namespace WorkfloPlus.Droid.Fragments.History
{
    public class HistoryFragment : BaseFragment<JobHistoryViewModel>, SwipeRefreshLayout.IOnRefreshListener, INavigator, IHostCapability, IAlert
    {
        //Views
        private SwipeRefreshLayout _swipeContainer;
        private HistoryAdapter _historyAdapter;
        private RecyclerView _recyclerView;
        private LinearLayout _containerNoJobs;
        private TextView _labelNoJobs;
        private TextView _labelTryRefresh;
        private TextView _labelLoadingJobs;
        private LinearLayout _containerLoadingJobs;
        private ImageView _imageSpinner;
        private Animation _spinnerAnimation;

        /// <summary>
        /// Set only after Initialize completes. Until then, an empty list leaves the loading state
        /// in place rather than showing the no-jobs message.
        /// </summary>
        private bool _viewModelInitialized;
        //----
        private readonly LandingActivity _landingActivity;

        public HistoryFragment(LandingActivity landingActivity)
        {
            _landingActivity = landingActivity;
        }
        
        public override View OnCreateView(LayoutInflater inflater,
            ViewGroup container,
            Bundle savedInstanceState)
        {
            //Setup
            ViewModel.RegisterHostCapability(this);
            ViewModel.TrackViewStartEvent();
            var layoutManager = new LinearLayoutManager(Context);
            //----

            var view = inflater.Inflate(Resource.Layout.HistoryFragment, container, false);
            _swipeContainer = view.FindViewById<SwipeRefreshLayout>(Resource.Id.SwipeRefreshHistory);
            _swipeContainer.SetOnRefreshListener(this);
            _recyclerView = view.FindViewById<RecyclerView>(Resource.Id.RecyclerView);
            _recyclerView.SetLayoutManager(layoutManager);
            _recyclerView.SetAdapter(_historyAdapter = new HistoryAdapter(Context, ViewModel));
            _containerNoJobs = view.FindViewById<LinearLayout>(Resource.Id.ContainerNoJobs);
            _labelNoJobs = view.FindViewById<TextView>(Resource.Id.LabelNoJobs);
            _labelTryRefresh = view.FindViewById<TextView>(Resource.Id.LabelTryRefresh);
            _containerLoadingJobs = view.FindViewById<LinearLayout>(Resource.Id.ContainerLoadingJobs);
            _labelLoadingJobs = view.FindViewById<TextView>(Resource.Id.LabelLoadingJobs);
            _imageSpinner = view.FindViewById<ImageView>(Resource.Id.imageViewLoadingJobs);

            _spinnerAnimation = AnimationUtils.LoadAnimation(Context, Resource.Animation.rotate);
            // The spinner keeps running from view creation until UpdateList clears it.
            _imageSpinner.StartAnimation(_spinnerAnimation);

            SetText();

            return view;
        }

        public override async void OnStart()
        {
            base.OnStart();

            // OnStart runs every time the fragment starts, so this flag limits view model
            // initialization to the first start.
            if (!_viewModelInitialized)
            {
                await ViewModel.Initialize();
                _viewModelInitialized = true;
            }
        }
        
        public override async void OnResume()
        {
            base.OnResume();

            // Skips the refresh if one is already in progress, for example one started by
            // pull-to-refresh.
            if(!ViewModel.IsRefreshing)
            {
                await ViewModel.RefreshJobInstances(false);
            }
        }

        public async void OnRefresh()
        {
            if(!ViewModel.IsRefreshing)
            {
                await ViewModel.RefreshJobInstances(true);
            }
            // Runs in both cases, whether or not a refresh was started, so the pull-to-refresh
            // indicator is dismissed either way.
            _swipeContainer.Refreshing = false;
        }

        public void ShowAlert(int id)
        {
            // Alerts are dropped while the activity is finishing, or while the fragment is being
            // removed or is not visible. An id outside 1 to 4 shows nothing.
            if (_landingActivity.IsFinishing || IsRemoving || !IsVisible) return;
            
            switch (id)
            {
                case 3:
                    AlertFactory.GetAlert(Context, GenericStrings.Error, GenericStrings.UnknownErrorRefreshingList, GenericStrings.Ok).Show();
                    break;
                case 2:
                    AlertFactory.GetAlert(Context, GenericStrings.Error, GenericStrings.NetworkError, GenericStrings.Ok).Show();
                    break;
                case 1:
                    AlertFactory.GetAlert(Context, GenericStrings.Error, GenericStrings.NetworkTimeout, GenericStrings.Ok).Show();
                    break;
                case 4:
                    AlertFactory.GetAlert(Context, GenericStrings.Error, GenericStrings.DataSyncInProgress, GenericStrings.Ok).Show();
                    break;
            }
        }
        
        public void Navigate<T>(object navigationObject = null)
            where T : BaseViewModel
        {
            // Only the job details destination is handled; other view model types do nothing.
            // navigationObject must be a JobDetailsNavigation or null, or the cast throws.
            if (typeof(T) == typeof(JobDetailsViewModel))
            {
                var intent = JobDetailsActivityNavigation.CreateNavigationIntent(ViewModel.AnalyticsScreenName, _landingActivity, (JobDetailsNavigation)navigationObject);
                StartActivity(intent);
            }
        }
        
        protected override void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Ignores changes once the activity is finishing or the fragment is being removed, so
            // the views are not touched during teardown.
            if (_landingActivity.IsFinishing || IsRemoving) return;
            
            switch(e.PropertyName)
            {
                case nameof(ViewModel.WorkSummaries):
                    // Views may only be changed on the UI thread, so the update is posted there.
                    _landingActivity.RunOnUiThread(UpdateList);
                    break;
            }
        }
        private void UpdateList()
        {
            // There are three cases. A non-empty list shows the list. A null or empty list, after
            // initialization and with no sync download running, shows the no-jobs message.
            // Otherwise the loading state stays as it is.
            if (ViewModel.WorkSummaries?.Any() == true)
            {
                _imageSpinner.ClearAnimation();
                _containerLoadingJobs.Visibility = ViewStates.Gone;
                _recyclerView.Visibility = ViewStates.Visible;
                _containerNoJobs.Visibility = ViewStates.Gone;

                _historyAdapter.UpdateWorkSummaries(ViewModel.WorkSummaries);
            }
            else if(_viewModelInitialized && !ViewModel.IsSyncDownloadInProgress)
            {
                _imageSpinner.ClearAnimation();
                _containerLoadingJobs.Visibility = ViewStates.Gone;
                _recyclerView.Visibility = ViewStates.Gone;
                _containerNoJobs.Visibility = ViewStates.Visible;
            }
        }
 
        private void SetText()
        {
            _labelNoJobs.Text = HistoryStrings.NoJobs;
            _labelTryRefresh.Text = GenericStrings.CheckConnection;
            _labelLoadingJobs.Text = HistoryStrings.LoadingJobs;
        }
    }
}
