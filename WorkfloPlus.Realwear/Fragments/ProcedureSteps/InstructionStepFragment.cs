/*
 * Shows an instruction step with a button that opens the full text. On click, three color
 * resources become "#RRGGBB" strings, the view model builds HTML from them, and the text detail
 * activity opens with the title and that HTML. The click handler is attached in OnStart and
 * removed in OnStop, so it only fires while the fragment is started.
 */
using Android.Content;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using WorkfloPlus.Core.LocalizationStrings.Generic;
using WorkfloPlus.Core.ViewModels.ProcedureSteps;
using WorkfloPlus.Realwear.Activities.Navigation;

namespace WorkfloPlus.Realwear.Fragments.ProcedureSteps
{
    public class InstructionStepFragment : BaseStepFragment<InstructionStepViewModel>
    {
        private Button _buttonReadMore;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_instruction_step, container, false);

            _buttonReadMore = view.FindViewById<Button>(Resource.Id.ButtonReadMore);

            SetText();

            // All help flags are false here. The other step fragments pass true as the first
            // argument only while their read-more button is visible.
            InJobActivity.SetHelp(false, okayCommand: false, information: false, photo: false, repeatCommand: false);

            return view;
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();
        }

        public override void OnStart()
        {
            base.OnStart();
            _buttonReadMore.Click += ButtonReadMore_Click;
        }

        public override void OnStop()
        {
            base.OnStop();

            _buttonReadMore.Click -= ButtonReadMore_Click;
        }

        private void ButtonReadMore_Click(object sender, System.EventArgs e)
        {
            // Substring(3) drops the first three characters. For a color string shaped
            // "#AARRGGBB", such as "#ff1a2b3c", that removes the hash and the alpha pair, and
            // adding "#" back gives "#1a2b3c". A string shorter than three characters throws.
            string colorFromTextStyle = "#" + Activity.Resources.GetString(Resource.Color.textColor).Substring(3);
            string colorFromBackgroundColor = "#" + Activity.Resources.GetString(Resource.Color.white).Substring(3);
            string colorFromLinkColor = "#" + Activity.Resources.GetString(Resource.Color.fontLink).Substring(3);

            StartActivity(TextDetailActivityNavigation.CreateNavigationIntent(Context, ViewModel.Title, ViewModel.Title, ViewModel.CreateValidHTML(colorFromTextStyle, colorFromBackgroundColor, colorFromLinkColor)));
        }

        private void SetText()
        {
            _buttonReadMore.Text = GenericStrings.FullDescriptionButtonLabel;
        }

    }
}
