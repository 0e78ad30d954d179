/*
 * OnCreate loads the layout, reads the path, file name, resource id and folder from the navigation
 * intent into AnnotationViewModel, and draws the image on a SignatureView. Handlers are attached
 * in OnStart and removed in OnStop, so a stopped activity does not react to the canvas or the
 * buttons. Each canvas update tells the view model an annotation was added, and the Reset button
 * follows HasEdits through PropertyChanged. Save encodes the canvas as a JPEG at the view model's
 * result path before returning the extras.
 */
using System;
using System.ComponentModel;
using System.IO;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using Cyriro.Mobile.Presentation.Droid.Controls;
using WorkfloPlus.Core.LocalizationStrings.Generic;
using WorkfloPlus.Core.LocalizationStrings.InJob;
using WorkfloPlus.Core.ViewModels;
using WorkfloPlus.Droid.Activities.Navigation;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace WorkfloPlus.Droid.Activities
{
    /// <summary>
    /// Draws on a photo of a media step. Save writes the annotated image and hands back its path,
    /// the resource id and whether it differs from the unannotated original; Reset goes back to
    /// that original; up or back leaves the photo as it was.
    /// </summary>
    [Activity(Theme = "@style/AppTheme")]
    public class AnnotationActivity : BaseActivity<AnnotationViewModel>
    {
        /// <summary>
        /// Quality passed to Bitmap.Compress, on Android's 0 to 100 scale.
        /// </summary>
        private const int JpegQuality = 90;
        /// <summary>
        /// Keys of the result intent extras; the activity that reads the result must use the same
        /// strings.
        /// </summary>
        private const string ResultImage = "AnnotationImage";
        private const string ResultResource = "AnnotationResource";
        private const string ResultHasEdits = "AnnotationHasEdits";

        private SignatureView _canvas;
        private Button _buttonReset;
        private Button _buttonSave;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_annotation);

            SetupToolbar(FindViewById<Toolbar>(Resource.Id.toolbarAnnotation), true, true, InJob.Annotate);
            _canvas = FindViewById<SignatureView>(Resource.Id.annotationCanvas);
            _buttonReset = FindViewById<Button>(Resource.Id.buttonAnnotationReset);
            _buttonSave = FindViewById<Button>(Resource.Id.buttonAnnotationSave);
            _buttonReset.Text = GenericStrings.Reset;
            _buttonSave.Text = GenericStrings.Save;

            // ShowImage reads ViewModel.ImagePath and HasEdits, so Initialize has to run before
            // it.
            ViewModel.Initialize(
                AnnotationNavigation.ExtractPathFromNavigationIntent(Intent),
                AnnotationNavigation.ExtractFilenameFromNavigationIntent(Intent),
                AnnotationNavigation.ExtractResourceIdFromNavigationIntent(Intent),
                AnnotationNavigation.ExtractResourceFolderFromNavigationIntent(Intent));
            ViewModel.TrackViewStartEvent();
            ShowImage();
        }

        protected override void OnStart()
        {
            base.OnStart();
            _canvas.SignatureUpdated += Canvas_SignatureUpdated;
            _buttonReset.Click += ButtonReset_Click;
            _buttonSave.Click += ButtonSave_Click;
        }

        protected override void OnStop()
        {
            base.OnStop();
            _canvas.SignatureUpdated -= Canvas_SignatureUpdated;
            _buttonReset.Click -= ButtonReset_Click;
            _buttonSave.Click -= ButtonSave_Click;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Android.Resource.Id.Home)
            {
                OnBackPressed();
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        public override void OnBackPressed()
        {
            // No result intent is attached, so none of the three extras are present for the
            // caller.
            SetResult(Result.Canceled);
            Finish();
        }

        protected override void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(AnnotationViewModel.HasEdits))
            {
                // The Enabled change is posted to the UI thread because PropertyChanged is handled
                // on whatever thread raised it.
                RunOnUiThread(() => _buttonReset.Enabled = ViewModel.HasEdits);
            }
        }

        private void ShowImage()
        {
            // Clearing first drops the strokes drawn so far, so after Reset the bitmap is shown
            // alone.
            _canvas.ClearCanvas();
            _canvas.SetExistingSignature(BitmapFactory.DecodeFile(ViewModel.ImagePath));
            _buttonReset.Enabled = ViewModel.HasEdits;
        }

        private void Canvas_SignatureUpdated(object sender, EventArgs e)
        {
            // Runs on every canvas update, not just on the first stroke.
            ViewModel.AnnotationAdded();
        }

        private void ButtonReset_Click(object sender, EventArgs e)
        {
            // The view model resets first, so ShowImage then reloads ImagePath and sets Reset's
            // Enabled from the new HasEdits.
            ViewModel.Reset();
            ShowImage();
        }

        private void ButtonSave_Click(object sender, EventArgs e)
        {
            // FileMode.Create overwrites any file already at ResultImagePath, and the using block
            // closes the stream before the path is handed back, so the file is complete when the
            // caller reads it.
            using (var stream = new FileStream(ViewModel.ResultImagePath, FileMode.Create))
            {
                _canvas.GetCanvasBitmap().Compress(Bitmap.CompressFormat.Jpeg, JpegQuality, stream);
            }

            var result = new Intent();
            result.PutExtra(ResultImage, ViewModel.ResultImagePath);
            result.PutExtra(ResultResource, ViewModel.ResourceId);
            // The JPEG is written even when nothing was drawn, so this flag is what tells the
            // caller whether the saved image has changes.
            result.PutExtra(ResultHasEdits, ViewModel.HasEdits);
            SetResult(Result.Ok, result);
            Finish();
        }
    }
}
