/*
 * Hosts a signature-capture procedure step. It inflates a SignatureView and a clear button, and
 * loads any previously saved signature from the view model's file path. Each change on the canvas
 * is saved back to the view model as a PNG stream. View event handlers are attached in OnStart and
 * detached in OnStop, so they only run while the fragment is started. Drawing start and end turn
 * scrolling off and on in the hosting job activity. View-model validation changes and
 * cleared-value notifications update the canvas, and ShowAlert lets the view model raise a
 * save-failure dialog by id.
 */
using System;
using System.IO;
using System.Threading;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using Cyriro.Mobile.Application.Support.Extensions.Droid;
using Cyriro.Mobile.Presentation.Droid.Controls;
using Presentation.Droid.Alerts;
using WorkfloPlus.Core.LocalizationStrings.Generic;
using WorkfloPlus.Core.ViewModels.ProcedureSteps;
using WorkfloPlus.Core.ViewModels.Support;
using AndroidX.Core.Content;
using SignatureStrings = WorkfloPlus.Core.LocalizationStrings.Signature.Signature;

namespace WorkfloPlus.Droid.Fragments.ProcedureSteps
{
    public class SignatureStepFragment : BaseStepFragment<SignatureStepViewModel>, IAlert, IHostCapability
    {
        /// <summary>
        /// Alert id the view model passes to ShowAlert; it is the only id that method acts on.
        /// </summary>
        private const int AlertUnableToSaveSignature = 1;

        private ImageButton _buttonClear;
        private SignatureView _signatureView;

        /// <summary>
        /// Created once per fragment instance; its token is handed to the SaveSignatureImageAsync
        /// call in SignatureView_SignatureUpdated.
        /// </summary>
        private readonly CancellationTokenSource _cancellationTokenSource;

        public SignatureStepFragment(SignatureStepViewModel signatureStepViewModel) :
            base(signatureStepViewModel)
        {
            _cancellationTokenSource = new CancellationTokenSource();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Registered before the views exist, so the view model can call back through this
            // fragment's interfaces such as IAlert.
            ViewModel.RegisterHostCapability(this);

            View view = inflater.Inflate(Resource.Layout.fragment_procedure_step_signature, container, false);

            _buttonClear = view.FindViewById<ImageButton>(Resource.Id.fragment_procedure_step_signature_content_button_clear);
            _signatureView = view.FindViewById<SignatureView>(Resource.Id.fragment_procedure_step_signature_content_signature_view);
            // The validation error colour reuses the image-capture delete-button background colour
            // resource.
            _signatureView.SetValidationErrorColor(new Color(ContextCompat.GetColor(Context, Resource.Color.procedure_step_image_capture_button_delete_background)));

            // Must come after the FindViewById calls, because SetSignature writes into
            // _signatureView.
            SetSignature();

            return view;
        }

        public override void OnStart()
        {
            // Each start adds exactly one subscription per event, and OnStop removes it, so
            // handlers do not pile up across stop/start cycles.
            _buttonClear.Click += ButtonClear_Click;
            _signatureView.SignatureUpdated += SignatureView_SignatureUpdated;
            _signatureView.DrawingStarted += SignatureView_DrawingStarted;
            _signatureView.DrawingEnded += SignatureView_DrawingEnded;
            base.OnStart();
        }

        public override void OnStop()
        {
            // Unsubscribe from signature update event
            _buttonClear.Click -= ButtonClear_Click;
            _signatureView.SignatureUpdated -= SignatureView_SignatureUpdated;
            _signatureView.DrawingStarted -= SignatureView_DrawingStarted;
            _signatureView.DrawingEnded -= SignatureView_DrawingEnded;
            base.OnStop();
        }

        protected override void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Skips updates while the activity is finishing, or the fragment is being removed or
            // is not visible.
            if (Activity.IsFinishing || IsRemoving || !IsVisible)
            {
                return;
            }

            switch (e.PropertyName)
            {
                case "ValidationFailed":
                    // Only a true value shows the error; a change back to false leaves the canvas
                    // as it is.
                    if (ViewModel.ValidationFailed)
                    {
                        _signatureView.ShowValidationError();
                    }
                    break;
            }
        }

        protected override void ValuesCleared(object sender, EventArgs e)
        {
            // Clears only the drawing; unlike ButtonClear_Click it does not delete the stored
            // image resource id.
            _signatureView.ClearCanvas();
        }

        protected override void SetColors()
        {
            // Loop steps get loop colours and a visible canvas border. The early return skips the
            // default styling below, which uses a transparent border.
            if (InJobActivity.IsLoopStep)
            {
                _buttonClear.Drawable.ApplyColourFilter(ContextCompat.GetColor(Context, Resource.Color.procedure_step_loop_image_capture_button_text));
                _buttonClear.Background = ContextCompat.GetDrawable(Context, Resource.Drawable.procedure_step_loop_image_capture_retake_button_background);
                _signatureView.SetBorderColor(new Color(ContextCompat.GetColor(Context, Resource.Color.procedure_step_loop_signature_canvas_border_color)));
                return;
            }

            _buttonClear.Drawable.ApplyColourFilter(ContextCompat.GetColor(Context, Resource.Color.procedure_step_image_capture_button_text));
            _buttonClear.Background = ContextCompat.GetDrawable(Context, Resource.Drawable.procedure_step_image_capture_retake_button_background);
            _signatureView.SetBorderColor(Color.Transparent);

        }

        public void ShowAlert(int id)
        {
            // Any other id is ignored.
            if (id == AlertUnableToSaveSignature)
            {
                AlertFactory.GetAlert(Activity, GenericStrings.Error, SignatureStrings.UnableToSaveSignature, GenericStrings.Ok)
                    .Show();
            }
        }

        private void SignatureView_DrawingEnded(object sender, EventArgs e)
        {
            // Scrolling is disabled in DrawingStarted and turned back on here. The
            // null-conditional skips both calls when there is no job activity.
            InJobActivity?.ToggleScrolling(true);
        }

        private void SignatureView_DrawingStarted(object sender, EventArgs e)
        {
            InJobActivity?.ToggleScrolling(false);
        }

        /// <summary>
        /// Sets the signature if one exists in the 'ValueResourceIds'
        /// </summary>
        private void SetSignature()
        {
            // The null-conditional comparison is false when ValueResourceIds is null, so null and
            // empty arrays both leave the canvas blank. Any entry makes it decode the file from
            // GetSignatureFilepath.
            if (ViewModel.ValueResourceIds?.Length > 0)
            {
                Bitmap imageBitmap = BitmapFactory.DecodeFile(ViewModel.GetSignatureFilepath());
                _signatureView.SetExistingSignature(imageBitmap);
            }
        }

        /// <summary>
        /// Handels when a user wants to clear the signature canvas.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonClear_Click(object sender, EventArgs e)
        {
            // Clears the canvas and then drops the saved image reference from the view model, so
            // both the display and the stored value are reset.
            _signatureView.ClearCanvas();
            ViewModel.DeleteImageValueResourceId();
        }

        /// <summary>
        /// Handels when the signature on the canvas has changed.
        /// </summary>
        private async void SignatureView_SignatureUpdated(object sender, EventArgs e)
        {
            // Same guard as ViewModel_PropertyChanged: nothing is saved while finishing, removing
            // or hidden.
            if (Activity.IsFinishing || IsRemoving || !IsVisible)
                return;

            using (MemoryStream ms = new MemoryStream())
            {
                // PNG is lossless, so Android ignores the quality argument of 100 for this format.
                await _signatureView.GetCanvasBitmap().CompressAsync(Bitmap.CompressFormat.Png, 100, ms);
                // Compression leaves the position at the end of the stream. Rewinding lets the
                // view model read the image from its first byte.
                ms.Position = 0;
                await ViewModel.SaveSignatureImageAsync(ms, _cancellationTokenSource.Token);
            }
        }
    }
}
