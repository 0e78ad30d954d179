using Android.OS;
using Android.Views;
using WorkfloPlus.Core.ViewModels.ProcedureSteps;

namespace WorkfloPlus.Droid.Fragments.ProcedureSteps
{
    /// <summary>
    /// An instruction: the step title fragment shows its title, description and warning, the
    /// assets fragment its attachments; there is nothing to answer.
    /// </summary>
    public class InstructionStepFragment : BaseStepFragment<InstructionStepViewModel>
    {
        public InstructionStepFragment(InstructionStepViewModel instructionStepViewModel) : base(instructionStepViewModel)
        {
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.fragment_instruction_step, container, false);
        }

        protected override void SetColors()
        {
        }
    }
}
