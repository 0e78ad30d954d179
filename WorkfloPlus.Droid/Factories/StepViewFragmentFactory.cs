/*
 * Maps each step view model to the Android fragment that displays it by testing the view model's
 * runtime type. Step types with no matching case get a placeholder fragment.
 */
using AndroidX.Fragment.App;
using WorkfloPlus.Core.ViewModels.ProcedureSteps;
using WorkfloPlus.Core.ViewUtilities;
using WorkfloPlus.Droid.Fragments.ProcedureSteps;
using WorkfloPlus.Droid.Fragments.ProcedureSteps.ChecklistStep;
using WorkfloPlus.Droid.Fragments.ProcedureSteps.DecisionSteps;
using WorkfloPlus.Droid.Fragments.ProcedureSteps.MediaStep;
using WorkfloPlus.Droid.Fragments.ProcedureSteps.SelectionStep;

namespace WorkfloPlus.Droid.Factories
{
    public class StepViewFragmentFactory : IStepViewFactory<Fragment>
    {
        public Fragment CreateStepView(IBaseStepViewModel stepViewModel, IStepCounter stepCounter)
        {
            // Patterns are tried in order and the first type match wins. A view model that derives
            // from another listed type must have its case placed above that type's case, or it
            // would get the base type's fragment.
            switch (stepViewModel)
            {
                case InstructionStepViewModel instructionStepViewModel:
                    return new InstructionStepFragment(instructionStepViewModel);
                case TextInputStepViewModel textInputStepViewModel:
                    return new TextInputStepFragment(textInputStepViewModel);
                case DateTimeInputStepViewModel dateTimeInputStepViewModel:
                    return new DateTimeInputStepFragment(dateTimeInputStepViewModel);
                case NumericStepViewModel numericStepViewModel:
                    return new NumericStepFragment(numericStepViewModel);
                case NumericQuantityStepViewModel numericQuantityStepViewModel:
                    return new NumericQuantityStepFragment(numericQuantityStepViewModel);
                case DecisionStepViewModel decisionStepViewModel:
                    return new DecisionStepFragment(decisionStepViewModel);
                case FormStepViewModel formStepViewModel:
                    return new FormStepFragment(formStepViewModel);
                case BarcodeStepViewModel barcodeStepViewModel:
                    return new BarcodeStepFragment(barcodeStepViewModel);
                case SelectionStepViewModel selectionStepViewModel:
                    return new SelectionStepFragment(selectionStepViewModel);
                case SignatureStepViewModel signatureStepViewModel:
                    return new SignatureStepFragment(signatureStepViewModel);
                case MediaStepViewModel mediaStepViewModel:
                    return new MediaStepFragment(mediaStepViewModel);
                case ChecklistStepViewModel checklistStepViewModel:
                    return new  ChecklistStepFragment(checklistStepViewModel);
                // Unknown step types fall through to here. The 'as' cast passes null when the view
                // model is not a BaseStepViewModel, and a null stepViewModel also lands here
                // because no type pattern matches null.
                default:
                    return new NotImplementedStepFragment(stepViewModel as BaseStepViewModel);
            }
        }
    }
}
