/*
 * Shows a procedure step's title and its HTML description, plus a warning icon when the step has
 * warning text. SetColors records whether the step is a loop step and colours the title.
 * SetViewModel then fills the title, builds the description page from resource colours and shows
 * or hides the icon. SetText reads the loop flag, so SetColors must run before SetViewModel for
 * the description background to match, and both need the views found in OnCreateView. Icon clicks
 * are forwarded as StepWarningIconClicked only between OnStart and OnStop.
 */
using System;
using Android.Graphics;
using Android.OS;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using AndroidX.Core.Content;
using AndroidX.Fragment.App;
using WorkfloPlus.Core.ViewModels.ProcedureSteps;

namespace WorkfloPlus.Droid.Fragments.ControlFragments
{
    public class StepTitleFragment : Fragment
    {
        private BaseStepViewModel _stepViewModel;
        private TextView _labelStepTitle;
        private WebView _labelStepDescription;
        private ImageView _imageStepWarningIcon;
        /// <summary>
        /// Set by SetColors and read by SetText to choose the description background, so it must be
        /// set before the view model is.
        /// </summary>
        private bool _isLoopStep;

        public event EventHandler StepWarningIconClicked;

        public override View OnCreateView(LayoutInflater inflater,
            ViewGroup container,
            Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.StepTitleFragment, container, false);

            _labelStepTitle = view.FindViewById<TextView>(Resource.Id.LabelStepTitle);
            _labelStepDescription = view.FindViewById<WebView>(Resource.Id.LabelStepDescription);
            _imageStepWarningIcon = view.FindViewById<ImageView>(Resource.Id.ImageStepWarningIcon);

            return view;
        }

        public void SetViewModel(BaseStepViewModel stepViewModel)
        {
            _stepViewModel = stepViewModel;

            SetText();
            SetVisibility();
        }

        public override void OnStart()
        {
            base.OnStart();

            // Subscribed here and removed in OnStop, so repeated start/stop cycles keep exactly
            // one handler attached.
            _imageStepWarningIcon.Click += ImageStepWarningIcon_Click;
        }

        public override void OnStop()
        {
            base.OnStop();

            _imageStepWarningIcon.Click -= ImageStepWarningIcon_Click;
        }
        
        public void SetColors(bool isLoopStep)
        {
            _isLoopStep = isLoopStep;

            if (isLoopStep)
            {
                _labelStepTitle.SetTextColor(ContextCompat.GetColorStateList(Activity, Resource.Color.darkblue));
            }
            else
            {
                _labelStepTitle.SetTextColor(ContextCompat.GetColorStateList(Activity, Resource.Color.theme_orange));
            }
        }

        private void SetText()
        {
            _labelStepTitle.Text = _stepViewModel.Title;

            string htmlBackgroundColor;
            if (_isLoopStep)
            {
                // Drops the first three characters of the colour string and puts '#' back in
                // front. A value like #ff1a2b3c becomes #1a2b3c, a form usable both in the HTML
                // and by Color.ParseColor.
                htmlBackgroundColor = "#" + this.Activity.Resources.GetString(Resource.Color.lightblue).Substring(3);
            }
            else
            {
                htmlBackgroundColor = "#" + this.Activity.Resources.GetString(Resource.Color.darkblue).Substring(3);
            }
            var htmlTextColor = "#" + this.Activity.Resources.GetString(Resource.Color.halftone).Substring(3);
            var htmlLinkColor = "#" + this.Activity.Resources.GetString(Resource.Color.theme_navy).Substring(3);


            _labelStepDescription.SetBackgroundColor(Color.ParseColor(htmlBackgroundColor));
            // Kept hidden until VisibleOnFinishWebViewClient sees the page finish, so an empty
            // view is not shown while the HTML loads.
            _labelStepDescription.Visibility = ViewStates.Gone;
            _labelStepDescription.VerticalScrollBarEnabled = false;
            _labelStepDescription.HorizontalScrollBarEnabled = false;
            _labelStepDescription.SetWebViewClient(new VisibleOnFinishWebViewClient());

            var unencodedHtml = _stepViewModel.CreateValidHTML(htmlBackgroundColor, htmlTextColor, htmlLinkColor);
            // Base64 stops characters such as the '#' in the colour values from being read as URL
            // syntax by LoadData.
            var encodedHtml = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(unencodedHtml));
            _labelStepDescription.LoadData(encodedHtml, "text/html; charset=UTF-8", "base64");
        }

        private void SetVisibility()
        {
            _imageStepWarningIcon.Visibility = _stepViewModel.HasWarningText
                ? ViewStates.Visible
                : ViewStates.Gone;
        }

        private void ImageStepWarningIcon_Click(object sender,
            EventArgs e)
        {
            StepWarningIconClicked?.Invoke(this, EventArgs.Empty);
        }
    }
}
