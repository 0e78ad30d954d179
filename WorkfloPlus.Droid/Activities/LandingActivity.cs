/*
 * Shows a tabbed dashboard in which each of three tabs swaps its own pre-built fragment into one
 * content frame. OnCreate builds the fragments before it attaches the tab listener and adds the
 * tabs. The first AddTab selects that tab, so ShowTab already has a fragment to show. The view
 * model is initialised on each resume and disposed on each pause.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using AndroidX.Fragment.App;
using Cyriro.Mobile.Application.Support.Extensions.Droid;
using Google.Android.Material.Tabs;
using WorkfloPlus.Core.LocalizationStrings.Landing;
using WorkfloPlus.Core.ViewModels;
using WorkfloPlus.Droid.Fragments.History;
using WorkfloPlus.Droid.Fragments.Schedule;
using WorkfloPlus.Droid.Fragments.Settings;

namespace WorkfloPlus.Droid.Activities
{
    /// <summary>
    /// The dashboard: the jobs (schedule), history and settings screens as tabs. Each tab's
    /// fragment is made once and put in the content frame when its tab is chosen; it refreshes
    /// its list as it resumes.
    /// </summary>
    [Activity(Theme = "@style/AppTheme")]
    public class LandingActivity : BaseActivity<LandingViewModel>, TabLayout.IOnTabSelectedListener
    {
        private TabLayout _tabs;
        /// <summary>
        /// Indexed by tab position, so the order of the fragments must match the order of the
        /// titles added in OnCreate.
        /// </summary>
        private Fragment[] _tabFragments;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_landing);

            if (!this.IsTablet())
            {
                RequestedOrientation = ScreenOrientation.Portrait;
            }

            ViewModel.TrackViewStartEvent();

            // Each fragment is made once here and reused, so switching tabs swaps the same
            // instances in and out.
            _tabFragments = new Fragment[] { new ScheduleFragment(), new HistoryFragment(this), new SettingsFragment(this) };
            _tabs = FindViewById<TabLayout>(Resource.Id.tabLayoutLanding);
            _tabs.AddOnTabSelectedListener(this);
            foreach (var title in new[] { LandingStrings.Jobs, LandingStrings.History, LandingStrings.Settings })
            {
                _tabs.AddTab(_tabs.NewTab().SetText(title));
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
            // Runs on every resume and is paired with Dispose in OnPause.
            ViewModel.Initialise();
        }

        protected override void OnPause()
        {
            base.OnPause();
            // The view model stops following uploads until the next Initialise.
            ViewModel.Dispose();
        }

        public void OnTabSelected(TabLayout.Tab tab) => ShowTab(tab.Position);

        public void OnTabUnselected(TabLayout.Tab tab)
        {
        }

        /// <summary>
        /// Reselecting does nothing, so tapping the current tab keeps its fragment as it is.
        /// </summary>
        public void OnTabReselected(TabLayout.Tab tab)
        {
        }

        private void ShowTab(int position)
        {
            if (_tabFragments == null || position < 0)
                return;

            // CommitNow runs the replace at once, so the chosen fragment is attached before the
            // tab callback returns.
            SupportFragmentManager.BeginTransaction()
                .Replace(Resource.Id.frameLandingContent, _tabFragments[position])
                .CommitNow();
        }
    }
}
