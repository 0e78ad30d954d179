using System;
using Android.OS;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using AndroidX.Fragment.App;
using WorkfloPlus.Core.ViewModels.ProcedureSteps;

namespace WorkfloPlus.Realwear.Fragments.ControlFragments
{
    /// <summary>
    /// Step header: the title, the description as HTML in a WebView and, when the step has one, a
    /// warning sign.
    /// </summary>
    public class StepTitleFragment : Fragment
    {
        private TextView _labelStepTitle;
        private WebView _webViewStepDescription;
        private ImageView _imageStepWarning;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_step_title, container, false);
            _labelStepTitle = view.FindViewById<TextView>(Resource.Id.label_step_title);
            _webViewStepDescription = view.FindViewById<WebView>(Resource.Id.web_view_step_description);
            _imageStepWarning = view.FindViewById<ImageView>(Resource.Id.image_step_warning);
            return view;
        }

        /// <summary>
        /// Must be called after OnCreateView, as it writes to the views.
        /// </summary>
        public void SetViewModel(BaseStepViewModel stepViewModel)
        {
            _labelStepTitle.Text = stepViewModel.Title;
            _imageStepWarning.Visibility = stepViewModel.HasWarningText ? ViewStates.Visible : ViewStates.Gone;

            // Colour resources read as "#AARRGGBB"; HTML takes "#RRGGBB".
            var textColor = "#" + Activity.Resources.GetString(Resource.Color.textColor).Substring(3);
            var backgroundColor = "#" + Activity.Resources.GetString(Resource.Color.white).Substring(3);
            var linkColor = "#" + Activity.Resources.GetString(Resource.Color.fontLink).Substring(3);
            _webViewStepDescription.SetBackgroundColor(Android.Graphics.Color.ParseColor(backgroundColor));
            // Hidden until loaded; VisibleOnFinishWebViewClient shows it.
            _webViewStepDescription.Visibility = ViewStates.Gone;
            _webViewStepDescription.SetWebViewClient(new VisibleOnFinishWebViewClient());
            var html = stepViewModel.CreateValidHTML(textColor, backgroundColor, linkColor);
            // Base64 keeps '#' and '%' in the HTML from being read as URL syntax.
            _webViewStepDescription.LoadData(Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(html)), "text/html; charset=UTF-8", "base64");
        }
    }
}
