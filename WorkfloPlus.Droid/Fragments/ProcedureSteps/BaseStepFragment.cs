/*
 * Base for procedure-step screens that each bind one step view model of type T inside an
 * InJobActivity. The host is captured in OnAttach. OnViewCreated then finds the step title and
 * assets child fragments, hands them the view model, calls the subclass's SetColors and registers
 * itself as the activity's current child. View-model events are subscribed in OnCreate and
 * released in OnDestroy, while the title's warning-icon event follows OnStart and OnStop.
 * Subclasses must override SetColors and may override ValuesCleared and ViewModel_PropertyChanged.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using WorkfloPlus.Core.LocalizationStrings.InJob;
using WorkfloPlus.Core.ViewModels.ProcedureSteps;
using WorkfloPlus.Droid.Activities;
using WorkfloPlus.Droid.Fragments.Assets;
using WorkfloPlus.Droid.Fragments.ControlFragments;

namespace WorkfloPlus.Droid.Fragments.ProcedureSteps
{
    public abstract class BaseStepFragment<T> : Fragment, IInJobChild
        where T : BaseStepViewModel
    {
        /// <summary>
        /// Y position that GetTopOfAssetView returns when the layout has no assets fragment.
        /// </summary>
        private const int NoAssetViewY = 0;

        protected TextView LabelValidationInfo;
        protected InJobActivity InJobActivity;

        private StepTitleFragment _stepTitleFragment;
        private AssetsFragment _assetsFragment;

        protected T ViewModel { get; private set; }
        /// <summary>
        /// True when the view model lists at least one asset.
        /// </summary>
        protected bool IsAssetBarShowing => ViewModel.Assets.Any();

        protected BaseStepFragment(T viewModel)
        {
            ViewModel = viewModel;
            // The fragment is retained across configuration changes, so the same instance keeps
            // its view model and its OnCreate subscriptions instead of being created again.
            RetainInstance = true;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            // Both child lookups give null when the inflated layout lacks that fragment id, and
            // the null-conditional calls then skip that setup.
            _stepTitleFragment = ChildFragmentManager.FindFragmentById(Presentation.Controls.Droid.Resource.Id.control_fragment_step_title) as StepTitleFragment;
            _stepTitleFragment?.SetColors(InJobActivity.IsLoopStep);
            _stepTitleFragment?.SetViewModel(ViewModel);
            _assetsFragment = ChildFragmentManager.FindFragmentById(Presentation.Controls.Droid.Resource.Id.asset_list_assets) as AssetsFragment;
            _assetsFragment?.Update(ViewModel.WorkflowFolderPath, ViewModel.Assets);
            // Runs after the subclass's OnCreateView, so overrides can colour views that subclass
            // has already found.
            SetColors();
            InJobActivity.CurrentChild = this;
        }

        public override void OnAttach(Android.Content.Context context)
        {
            base.OnAttach(context);
            // InJobActivity is set only for Activity contexts. The cast throws if that Activity is
            // not an InJobActivity, so these fragments must be hosted by one.
            if (context is Android.App.Activity)
            {
                InJobActivity = (InJobActivity)context;
            }
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
            ViewModel.ValuesCleared += ValuesCleared;
            ViewModel.ScrollViewScrollToAttachments += ViewModel_ScrollViewScrollToAttachments;
            base.OnCreate(savedInstanceState);
        }

        public override void OnDestroy()
        {
            ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
            ViewModel.ValuesCleared -= ValuesCleared;
            ViewModel.ScrollViewScrollToAttachments -= ViewModel_ScrollViewScrollToAttachments;
            base.OnDestroy();
        }

        public override void OnStart()
        {
            base.OnStart();
            if (_stepTitleFragment != null)
            {
                _stepTitleFragment.StepWarningIconClicked += StepTitleFragment_StepWarningIconClicked;
            }
        }

        public override void OnStop()
        {
            base.OnStop();
            if (_stepTitleFragment != null)
            {
                _stepTitleFragment.StepWarningIconClicked -= StepTitleFragment_StepWarningIconClicked;
            }
        }

        public float GetTopOfAssetView()
        {
            // Returns the assets view's Top in pixels relative to its parent, or NoAssetViewY when
            // there is no assets fragment.
            if (_assetsFragment != null)
            {
                return _assetsFragment.View.Top;
            }
            else
            {
                return NoAssetViewY;
            }
        }

        protected virtual void ValuesCleared(object sender, EventArgs e)
        {
        }

        protected virtual void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        protected abstract void SetColors();

        private void ViewModel_ScrollViewScrollToAttachments(object sender, EventArgs e)
        {
            // Scrolls the host to the top of the assets view; with no assets fragment the request
            // is ignored.
            if (_assetsFragment != null)
            {
                ((InJobActivity)Context).ScrollTo(_assetsFragment.View.Top);
            }
        }

        private void StepTitleFragment_StepWarningIconClicked(object sender, EventArgs e)
        {
            InJobActivity.ShowStepWarningAlert(ViewModel.WarningText);
        }
    }
}
