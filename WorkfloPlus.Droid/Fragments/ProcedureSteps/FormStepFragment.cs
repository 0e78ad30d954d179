/*
 * Screen for a form step. It inflates the form layout, shows the view model's title text and
 * separates the form's children with a grey divider. The title colour is set in SetColors, which
 * the base class calls once the view exists, and is either the loop-step grey or the workflow
 * grey.
 */
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using AndroidX.Core.Content.Resources;
using AndroidViewColor = Android.Resource.Color;
using ControlColor = WorkfloPlus.Droid.Presentation.Controls.Droid.Resource.Color;
using ControlDrawable = WorkfloPlus.Droid.Presentation.Controls.Droid.Resource.Drawable;
using WorkfloPlus.Core.LocalizationStrings.InJob;
using WorkfloPlus.Core.ViewModels.ProcedureSteps;
using WorkfloPlus.Droid.Fragments.ControlFragments;
using Color = Android.Graphics.Color;

namespace WorkfloPlus.Droid.Fragments.ProcedureSteps
{
    public class FormStepFragment : BaseStepFragment<FormStepViewModel>
    {
        private TextView _labelStepTitle;

        public FormStepFragment(FormStepViewModel formStepViewModel) : base(formStepViewModel)
        {
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Presentation.Controls.Droid.Resource.Layout.procedure_step_form, container, false);
            var linearLayoutForm = view.FindViewById<LinearLayout>(Presentation.Controls.Droid.Resource.Id.layout_form);
            // Kept as a field so SetColors, which the base class runs later, can reach it.
            _labelStepTitle = view.FindViewById<TextView>(Presentation.Controls.Droid.Resource.Id.label_step_title);
            // Dividers go only between children, not before the first or after the last.
            linearLayoutForm.ShowDividers = ShowDividers.Middle;
            linearLayoutForm.SetDividerDrawable(ResourcesCompat.GetDrawable(Resources, ControlDrawable.sized_divider_grey, null));
            SetText();

            return view;
        }

        protected override void SetColors()
        {
            // Loop steps get the loop-theme grey, and other steps get the workflow grey.
            if (InJobActivity.IsLoopStep)
            {
                 _labelStepTitle.SetTextColor(ContextCompat.GetColorStateList(Activity, ControlColor.loop_step_theme_grey));
            }
            else
            {
                _labelStepTitle.SetTextColor(ContextCompat.GetColorStateList(Activity, ControlColor.workflow_step_theme_grey));
            }
        }

        private void SetText()
        {
            _labelStepTitle.Text = ViewModel.TitleText;
        }
    }
}
