using Android.OS;
using Android.Views;
using Android.Widget;
using WorkfloPlus.Core.LocalizationStrings.InJob;
using WorkfloPlus.Core.ViewModels.ProcedureSteps;

namespace WorkfloPlus.Droid.Fragments.ProcedureSteps
{
    /// <summary>
    /// A step of a kind this app has no screen for: its title and description, and a notice
    /// naming the kind.
    /// </summary>
    public class NotImplementedStepFragment : BaseStepFragment<BaseStepViewModel>
    {
        private TextView _labelStepNotImplemented;

        public NotImplementedStepFragment(BaseStepViewModel stepViewModel) : base(stepViewModel)
        {
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_not_implemented_step, container, false);
            _labelStepNotImplemented = view.FindViewById<TextView>(Resource.Id.labelStepNotImplemented);
            _labelStepNotImplemented.Text = ViewModel.StepType + " " + InJob.StepNotImplementedText;
            return view;
        }

        protected override void SetColors()
        {
        }
    }
}
