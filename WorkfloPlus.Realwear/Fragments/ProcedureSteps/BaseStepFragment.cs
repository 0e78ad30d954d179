/*
 * Supplies what every step fragment shares: on attach it takes the host InJobActivity, pulls the
 * current step's view model from the activity's InJobViewModel and gives the step's assets to the
 * asset bar. Once the view exists it passes the same view model to the title child fragment.
 * Subclasses use InJobActivity and ViewModel and fill the label fields themselves.
 */
using System.ComponentModel;
using System.Linq;

using Android.OS;
using Android.Views;
using Android.Widget;

using AndroidX.Fragment.App;
using AndroidX.Lifecycle;


using WorkfloPlus.AndroidViewModels;
using WorkfloPlus.Core.LocalizationStrings.Generic;
using WorkfloPlus.Core.Models;
using WorkfloPlus.Core.ViewModels.ProcedureSteps;
using WorkfloPlus.Realwear.Activities.InJob;
using WorkfloPlus.Realwear.Activities.Navigation;
using WorkfloPlus.Realwear.Fragments.ControlFragments;

namespace WorkfloPlus.Realwear.Fragments.ProcedureSteps
{
    public class BaseStepFragment<T> : Fragment where T : BaseStepViewModel
    {
        protected InJobActivity InJobActivity;

        protected TextView LabelValidationInfo;
        protected TextView LabelTitle;
        protected TextView LabelDescription;

        protected T ViewModel { get; set; }
        protected bool IsAssetBarShowing => ViewModel.Assets.Any();
        protected bool EllipsizedCorrectly;

        private StepTitleFragment _stepTitleFragment;

        public BaseStepFragment()
        {
            // Keeps the fragment instance across configuration changes, so the fields set in
            // OnAttach survive them.
            RetainInstance = true;
        }

        public override void OnAttach(Android.Content.Context context)
        {
            base.OnAttach(context);

            if (context is FragmentActivity)
            {
                // The host must be an InJobActivity and its current step view model must be a T,
                // or these casts throw.
                InJobActivity = (InJobActivity)context;
                    var inJobViewModel = new ViewModelProvider(InJobActivity).Get(Java.Lang.Class.FromType(typeof(InJobViewModel))) as InJobViewModel;
                ViewModel = (T)inJobViewModel.CoreViewModel.CurrentStepViewModel;
            }

            // The asset bar is optional; if the layout has none, SetAssets is skipped.
            var assetBarControl = InJobActivity.FindViewById<AssetBarControl>(Resource.Id.assetBarControl);
            var intent = AssetListNavigation.CreateNavigationIntent(Context, ViewModel.Assets, ViewModel.WorkflowFolderPath);
            assetBarControl?.SetAssets(ViewModel.Assets, intent, InJobActivity, ViewModel.WorkflowFolderPath);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            _stepTitleFragment = ChildFragmentManager.FindFragmentById(Resource.Id.fragmentTitle) as StepTitleFragment;
            // The title child fragment is optional and, when present, receives the same step view
            // model.
            _stepTitleFragment?.SetViewModel(ViewModel);
        }

        protected virtual void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }
    }
}
