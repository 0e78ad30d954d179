/*
 * Runs one photo or video step of a procedure: the user adds media from the camera or the gallery,
 * sees the items in a list, and can open, delete or annotate them. A tap on the add area opens a
 * bottom sheet, and each button checks camera and storage permissions before it launches another
 * activity. The result comes back in OnActivityResult, which hands new files to the view model.
 * Three fields carry state between a launch and its result: _resourceId,
 * _onRequestedPermissionResult and _cancellationTokenSources. For photos, the annotation screen's
 * output is saved under a fresh resource id, and a "_original" companion JPEG keeps the unedited
 * image so edits can be reset.
 */
using Android.Content;
using Android.Content.PM;
using Android.Database;
using Android.Net;
using Android.OS;
using Android.Provider;
using Android.Text;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using AndroidX.RecyclerView.Widget;
using Autofac;
using Google.Android.Material.BottomSheet;
using Cyriro.Mobile.Application.Support.Extensions.Droid;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Graphics;
using WorkfloPlus.Core;
using WorkfloPlus.Core.LocalizationStrings.Generic;
using WorkfloPlus.Core.ViewModels.ProcedureSteps;
using WorkfloPlus.Core.ViewModels.Support;
using WorkfloPlus.Core.ViewUtilities;
using WorkfloPlus.Droid.Activities.Navigation;
using Path = System.IO.Path;

namespace WorkfloPlus.Droid.Fragments.ProcedureSteps.MediaStep
{
    public class MediaStepFragment : BaseStepFragment<MediaStepViewModel>, IAlert, IHostCapability, IMediaInteractionListener
    {
        /// <summary>
        /// Request codes passed to StartActivityForResult and matched in OnActivityResult to tell
        /// which launch a result belongs to.
        /// </summary>
        private const int GalleryRequestCode = 1887;
        private const int CameraRequestCode = 1888;
        /// <summary>
        /// Passed to RequestPermissions and checked in OnRequestPermissionsResult; any other code
        /// goes to the base class.
        /// </summary>
        private const int CameraAndExternalStoragePermissionsRequestCode = 1556;
        /// <summary>
        /// Sent as MediaStore.ExtraVideoQuality, only for video capture when the view model enables
        /// media upload optimisation.
        /// </summary>
        private const int LowQualityVideoMode = 0;
        private const int AnnotationRequestCode = 1889;
        /// <summary>
        /// MIME filters for the gallery pick intent, chosen by step type.
        /// </summary>
        private const string MimeTypeImage = "image/*";
        private const string MimeTypeVideo = "video/*";
        /// <summary>
        /// Extensions for files created in the resource folder; annotated photos are always saved
        /// as JPEG.
        /// </summary>
        private const string ExtensionJpeg = ".jpg";
        private const string ExtensionMp4 = ".mp4";
        /// <summary>
        /// Compared with ViewModel.AnalyticsStepName to pick photo or video behaviour; other names
        /// fall into default branches or match no case at all.
        /// </summary>
        private const string PhotoAnalyticsStepName = "PhotoInputStep";
        private const string VideoAnalyticsStepName = "VideoInputStep";

        private TextView _labelTapToAddPhoto;
        private TextView _labelTapToAddVideo;
        private ImageView _imageTapToAddPhoto;
        private ImageView _imageTapToAddVideo;
        private RecyclerView _mediaListPhoto;
        private RecyclerView _mediaListVideo;
        private RelativeLayout _layoutTapToAddPhoto;
        private RelativeLayout _layoutTapToAddVideo;
        /// <summary>
        /// One dialog per view; each tap on the add area replaces its content view with a newly
        /// inflated sheet.
        /// </summary>
        private BottomSheetDialog _bottomSheet;
        private Button _buttonCapturePhotoVideo;
        private Button _buttonChooseFromGallery;
        /// <summary>
        /// Remembers which action triggered the permission check, so it can run once the user
        /// grants every permission; it stays null until a capture or gallery button is clicked.
        /// </summary>
        private Action _onRequestedPermissionResult;
        /// <summary>
        /// Set just before the camera or gallery launches, and read back when the result arrives;
        /// it names the camera output file and keys the gallery save, so it only holds the latest
        /// launch.
        /// </summary>
        private Guid _resourceId;
        /// <summary>
        /// Holds every media file of the step: "&lt;id&gt;.jpg" or "&lt;id&gt;.mp4" main files and
        /// "&lt;id&gt;_original.jpg" unannotated copies.
        /// </summary>
        private Java.IO.File _resourceFolder;

        private MediaListItemAdapter _listAdapter;

        private readonly Cyriro.Mobile.Components.FileViewer.IFileViewerComponent _fileViewerComponent;
        private readonly IAssetFileType _assetFileType;
        private readonly Cyriro.Mobile.Application.Support.Logging.ILogger _logger;
        /// <summary>
        /// One token source per gallery import still saving, keyed by resource id; an entry is
        /// removed when its save completes or is cancelled.
        /// </summary>
        private readonly Dictionary<Guid, CancellationTokenSource> _cancellationTokenSources;

        /// <summary>
        /// Services are resolved from the app's Autofac container here, so they are ready before
        /// OnCreateView runs.
        /// </summary>
        public MediaStepFragment(MediaStepViewModel viewModel) : base(viewModel)
        {
            _fileViewerComponent = App.Container.Resolve<Cyriro.Mobile.Components.FileViewer.IFileViewerComponent>();
            _assetFileType = App.Container.Resolve<IAssetFileType>();
            _logger = App.Container.Resolve<Cyriro.Mobile.Application.Support.Logging.ILogger>();
            _cancellationTokenSources = new Dictionary<Guid, CancellationTokenSource>();
        }

        #region Overrides

        /// <summary>
        /// Initializes the view model and registers this fragment as its host capability, binds
        /// views, then builds the list. SetLayout must run before SetItems, because SetLayout
        /// creates _listAdapter.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.fragment_media_step, container, false);

            ViewModel.Initialize();
            ViewModel.RegisterHostCapability(this);

            _labelTapToAddPhoto = view.FindViewById<TextView>(Resource.Id.label_tap_to_add_photo);
            _labelTapToAddVideo = view.FindViewById<TextView>(Resource.Id.label_tap_to_add_video);
            _mediaListPhoto = view.FindViewById<RecyclerView>(Resource.Id.media_list_photo);
            _mediaListVideo = view.FindViewById<RecyclerView>(Resource.Id.media_list_video);
            _layoutTapToAddPhoto = view.FindViewById<RelativeLayout>(Resource.Id.layout_tap_to_add_photo);
            _layoutTapToAddVideo = view.FindViewById<RelativeLayout>(Resource.Id.layout_tap_to_add_video);
            _imageTapToAddPhoto = view.FindViewById<ImageView>(Resource.Id.image_tap_to_add_photo);
            _imageTapToAddVideo = view.FindViewById<ImageView>(Resource.Id.image_tap_to_add_video);

            // Directory.CreateDirectory does nothing when the folder already exists, so recreating
            // the view is harmless.
            _resourceFolder = new Java.IO.File(ViewModel.ResourceFolderPath);
            Directory.CreateDirectory(_resourceFolder.AbsolutePath);

            _bottomSheet = new BottomSheetDialog(Context);
            

            SetText();
            SetLayout();
            SetViewForStepType();
            _listAdapter.SetItems(ViewModel.MediaItems);

            return view;
        }

        /// <summary>
        /// Click handlers are attached here and detached in OnStop, so each start/stop cycle adds
        /// exactly one handler and none pile up.
        /// </summary>
        public override void OnStart()
        {
            base.OnStart();

            _layoutTapToAddPhoto.Click += LayoutTapToAddPhotoVideo_Click;
            _layoutTapToAddVideo.Click += LayoutTapToAddPhotoVideo_Click;
        }

        /// <summary>
        /// Reloads the items whenever the fragment returns to the front, for example after the
        /// camera, gallery or annotation activity closes.
        /// </summary>
        public override void OnResume()
        {
            base.OnResume();
            _listAdapter.SetItems(ViewModel.MediaItems);
        }

        public override void OnStop()
        {
            base.OnStop();

            _layoutTapToAddPhoto.Click -= LayoutTapToAddPhotoVideo_Click;
            _layoutTapToAddVideo.Click -= LayoutTapToAddPhotoVideo_Click;
        }

        /// <summary>
        /// Every pending gallery save is signalled before teardown. Entries are not removed here;
        /// if the view model's save throws OperationCanceledException, SaveStreamResourceAsync
        /// removes its own entry.
        /// </summary>
        public override void OnDestroyView()
        {
            // It is necessary to cancel the co running the save operation when leaving the screen, as some files are so large that they could cause problems
            foreach (KeyValuePair<Guid, CancellationTokenSource> cancellationTokenSources in _cancellationTokenSources)
            {
                cancellationTokenSources.Value.Cancel();
            }

            base.OnDestroyView();
        }


        /// <summary>
        /// The method is async void because it overrides a framework callback. Results other than
        /// Ok are ignored, so a cancelled capture, pick or annotation changes nothing.
        /// </summary>
        public override async void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            if (resultCode == (int)global::Android.App.Result.Ok)
            {
                switch (requestCode)
                {
                    // The camera wrote straight to "<_resourceId><ext>" through ExtraOutput, so
                    // only the view model needs to register the id.
                    case CameraRequestCode:
                        {
                            ViewModel.SaveResource(_resourceId);
                            break;
                        }
                    // The gallery returns a content URI in data.Data, which is copied into the
                    // step's storage asynchronously.
                    case GalleryRequestCode:
                        {
                            await SaveStreamResourceAsync(data.Data);
                            break;
                        }
                    // The annotation activity returns the edited image path, the id of the
                    // resource it edited, and whether any edits remain; Guid.Parse throws if the
                    // id extra is missing or malformed.
                    case AnnotationRequestCode:
                        {
                            var resultPath = data.GetStringExtra("AnnotationImage");
                            var resourceId = Guid.Parse(data.GetStringExtra("AnnotationResource"));
                            var hasEdits = data.GetBooleanExtra("AnnotationHasEdits", false);

                            // The annotated bitmap is decoded up front; only the branches that
                            // fall through to the final save use it.
                            var saveBitmap = BitmapFactory.DecodeFile(resultPath);
                            // These are the current main file and its unannotated companion for
                            // the edited resource.
                            var destinationImageFilePath = Path.Combine(_resourceFolder.AbsolutePath, string.Format("{0}{1}", resourceId, ExtensionJpeg));
                            var destinationImageFilePathOriginal = Path.Combine(_resourceFolder.AbsolutePath, string.Format("{0}_original{1}", resourceId, ExtensionJpeg));

                            //File needed for reset to current original. The main image file to be replaced
                            var destinationImageFilePathReset = File.Exists(destinationImageFilePath) ? destinationImageFilePath : ViewModel.MediaItems.First(mi => mi.ResourceId == resourceId).Path;

                            //Saving three destination file paths
                            var replacementResourceId = Guid.NewGuid();
                            // A fresh id is used so the result replaces the old resource rather
                            // than overwriting it. For example, editing resource A writes B.jpg
                            // (and maybe B_original.jpg), then deletes A and saves B.
                            var destinationImageFilePathForMainImage = Path.Combine(_resourceFolder.AbsolutePath, string.Format("{0}{1}", replacementResourceId, ExtensionJpeg));//Used for the main image
                            var destinationImageFilePathForOriginalImage = Path.Combine(_resourceFolder.AbsolutePath, string.Format("{0}_original{1}", replacementResourceId, ExtensionJpeg));//Used for the original image

                            //No original image and the new image has been annotated
                            if (!File.Exists(destinationImageFilePathOriginal) && hasEdits)
                            {
                                // First annotation of a photo: the unedited source is copied as
                                // the new id's original, so a later reset can restore it. A
                                // failure here is only logged, and the annotated image is still
                                // saved below.
                                Bitmap bmOriginal = BitmapFactory.DecodeFile(destinationImageFilePathReset);
                                try
                                {
                                    FileStream outOriginal = new FileStream(destinationImageFilePathForOriginalImage, FileMode.Create);
                                    bmOriginal.Compress(Bitmap.CompressFormat.Jpeg, 100, outOriginal);
                                    outOriginal.Close();
                                    System.Console.WriteLine("Saved original file as " + destinationImageFilePathForOriginalImage);
                                }
                                catch (IOException ex)
                                {
                                    System.Console.WriteLine("NOT saved as " + destinationImageFilePathForOriginalImage + " because"+ ex.Message);
                                }
                            }
                            //An original image has been annotated and the new image has no annotations 
                            else if (File.Exists(destinationImageFilePathOriginal) && !hasEdits) 
                            {
                                // The user removed all annotations: the stored original becomes
                                // the new main image and no new original is written. The method
                                // returns before the annotated bitmap is used.
                                Bitmap originalBitmap = BitmapFactory.DecodeFile(destinationImageFilePathOriginal);
                                try
                                {

                                FileStream outMainWithoutAnn = new FileStream(destinationImageFilePathForMainImage, FileMode.Create);
                                originalBitmap.Compress(Bitmap.CompressFormat.Jpeg, 100, outMainWithoutAnn);
                                outMainWithoutAnn.Close();
                                    System.Console.WriteLine("Saved original file as " + destinationImageFilePathForMainImage);
                                }
                                catch (IOException ex)
                                {
                                    System.Console.WriteLine("NOT saved as " + destinationImageFilePathForMainImage + " because"+ ex.Message);
                                    // If writing fails, the old resource and its original are left
                                    // as they were.
                                    return;
                                }

                                // The replacement has no annotations, so no unannotated copy is
                                // kept.
                                File.Delete(destinationImageFilePathOriginal);

                                // The old resource is deleted before the replacement id is saved,
                                // so the list never shows both.
                                ViewModel.DeleteResource(resourceId);
                                ViewModel.SaveResource(replacementResourceId);
                                return;
                            }
                            //An original image has been annotated and the new image has been annotated
                            else if (File.Exists(destinationImageFilePathOriginal) && hasEdits)
                            {
                                // Re-annotating an already annotated photo: the existing original
                                // is carried over to the new id, so a reset still goes back to the
                                // first unedited photo rather than to the previous annotation.
                                Bitmap bmOriginalWithAnn = BitmapFactory.DecodeFile(destinationImageFilePathOriginal);

                                try
                                {

                                    FileStream outOriginalWithAnn = new FileStream(destinationImageFilePathForOriginalImage, FileMode.Create);
                                    bmOriginalWithAnn.Compress(Bitmap.CompressFormat.Jpeg, 100, outOriginalWithAnn);
                                    outOriginalWithAnn.Close();
                                System.Console.WriteLine("Saved original file as " + destinationImageFilePathForOriginalImage); 
                                 }
                                catch (IOException ex)
                                {
                                    System.Console.WriteLine("NOT saved as " + destinationImageFilePathForOriginalImage + " because"+ ex.Message);
                                }

                            }


                            else if (!File.Exists(destinationImageFilePathOriginal) && !hasEdits)
                            {
                                // There is no original and no edits, so nothing changed; no file
                                // is written and the resource keeps its id.
                                return;
                            }
                                


                            // Reached by the three branches that keep annotations. The annotated
                            // bitmap becomes the replacement's main file, the old original and the
                            // annotation activity's output file are deleted, and the resource is
                            // swapped.
                            try
                            {
                              
                                FileStream outMain = new FileStream(destinationImageFilePathForMainImage, FileMode.Create);
                                saveBitmap.Compress(Bitmap.CompressFormat.Jpeg, 100, outMain);
                                outMain.Close();
                                System.Console.WriteLine("Saved as " + destinationImageFilePathForMainImage);

                                if (File.Exists(destinationImageFilePathOriginal)) //Delete original whatever the output
                                {
                                    File.Delete(destinationImageFilePathOriginal);
                                }

                                File.Delete(resultPath);

                                ViewModel.DeleteResource(resourceId);
                                ViewModel.SaveResource(replacementResourceId);
                                // The step now has an image; if the view model raises the change,
                                // ViewModel_PropertyChanged restores the normal dotted borders.
                                ViewModel.ValidationFailed = false;
                            }
                            catch (IOException ex)
                            {
                                System.Console.WriteLine("NOT saved as " + destinationImageFilePathForMainImage + " because"+ ex.Message);
                            }
                            break;
                            
                         
                        }
                }
            }
        }

        /// <summary>
        /// Only this fragment's permission request is handled here. Enumerable.All returns true for
        /// an empty array, so an empty grant result (as Android gives for an interrupted request)
        /// also runs the stored action.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            if (requestCode == CameraAndExternalStoragePermissionsRequestCode)
            {
                bool all = grantResults.All(x => x == Permission.Granted);

                if (all)
                {
                    // Reruns whichever of camera or gallery capture set the callback before the
                    // request.
                    _onRequestedPermissionResult();
                    return;
                }

                // Any denied permission shows an alert that offers the settings screen instead of
                // launching.
                global::Presentation.Droid.Alerts.PermissionsRequiredAlert.ShowPermissionRequiredAlert(
                    InJobActivity,
                    GenericStrings.PermissionRequiredAlertTitle,
                    GenericStrings.CameraAndExternalStoragePermissionsDeniedAlertText,
                     GenericStrings.PermissionRequiredAlertSettingsButton,
                     GenericStrings.Cancel);

                return;
            }

            // Other request codes go to the base class.
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        #endregion

        #region IAlert Implementation

        /// <summary>
        /// Maps alert ids defined by the view model to dialogs; unmatched ids show nothing.
        /// </summary>
        public void ShowAlert(int id)
        {
            switch (id)
            {
                case MediaStepViewModel.UnableToSaveGalleryImageAlertId:
                    {
                        var alert = global::Presentation.Droid.Alerts.AlertFactory.GetAlert(Activity as global::Android.Content.Context,
                            Core.LocalizationStrings.InJob.InJob.UnableToSaveItemTitle,
                            Core.LocalizationStrings.InJob.InJob.UnableToSaveItemMessage,
                            Core.LocalizationStrings.Generic.GenericStrings.Ok);

                        alert.Show();
                    }
                    break;
                case MediaStepViewModel.CannotOpenFileFromGalleryAlertId:
                    {
                        var alert = global::Presentation.Droid.Alerts.AlertFactory.GetAlert(Activity as global::Android.Content.Context,
                            Core.LocalizationStrings.Generic.GenericStrings.Error,
                            Core.LocalizationStrings.Generic.GenericStrings.UnableToOpenFile,
                            Core.LocalizationStrings.Generic.GenericStrings.Ok);

                        alert.Show();
                    }
                    break;
            }
        }

        #endregion

        #region IHostCapability Implementation

        /// <summary>
        /// Inbound data sync is cancelled before leaving for another activity. Photo steps open the
        /// annotation screen, passing the "_original" path when that file exists and null
        /// otherwise. Other steps open the file in an external viewer.
        /// </summary>
        public void OpenFile(string filePath)
        {
            InJobActivity.CancelInboundDataSync();

            if (ViewModel.AnalyticsStepName == PhotoAnalyticsStepName)
            {
                var mediaItemModel = ViewModel.MediaItems.FirstOrDefault(m => m.Path == filePath);

                var destinationImageFilePathForOriginalImage = Path.Combine(
                    _resourceFolder.AbsolutePath,
                    string.Format("{0}_original{1}", mediaItemModel.ResourceId, ExtensionJpeg));

                var originalImagePath = File.Exists(destinationImageFilePathForOriginalImage) ? destinationImageFilePathForOriginalImage : null;

                
                StartActivityForResult(
                    AnnotationNavigation.CreateNavigationIntent(Activity, mediaItemModel.Path, originalImagePath, mediaItemModel.ResourceId, _resourceFolder.AbsolutePath),
                    AnnotationRequestCode);

            }
            else
            {
                OpenGivenFile(filePath);
            }
        }

        /// <summary>
        /// Asks for confirmation first; only the OK action calls ConfirmDeleteResource. Step names
        /// other than photo or video show no dialog.
        /// </summary>
        public void DeleteResource(Guid resourceId)
        {
            switch (ViewModel.AnalyticsStepName)
            {
                case PhotoAnalyticsStepName:
                    {
                        var alert = global::Presentation.Droid.Alerts.AlertFactory.GetAlert(Context,
                            Core.LocalizationStrings.InJob.InJob.DeletePhoto,
                            Core.LocalizationStrings.InJob.InJob.AreYouSureDeletePhoto,
                            Core.LocalizationStrings.Generic.GenericStrings.Ok,
                            Core.LocalizationStrings.Generic.GenericStrings.Cancel,
                            null,
                            () => ConfirmDeleteResource(resourceId),
                            null, null);

                        alert.Show();
                        break;
                    }

                case VideoAnalyticsStepName:
                    {
                        var alert = global::Presentation.Droid.Alerts.AlertFactory.GetAlert(Context,
                            Core.LocalizationStrings.InJob.InJob.DeleteVideo,
                            Core.LocalizationStrings.InJob.InJob.AreYouSureDeleteVideo,
                            Core.LocalizationStrings.Generic.GenericStrings.Ok,
                            Core.LocalizationStrings.Generic.GenericStrings.Cancel,
                            null,
                            () => ConfirmDeleteResource(resourceId),
                            null, null);

                        alert.Show();
                        break;
                    }
            }
        }

        /// <summary>
        /// Only the OK action stops processing: it tells the view model and cancels any matching
        /// gallery save.
        /// </summary>
        public void CancelProcessing(Guid resourceId)
        {
            var alert = global::Presentation.Droid.Alerts.AlertFactory.GetAlert(Context,
                            Core.LocalizationStrings.InJob.InJob.StopProcessing,
                            Core.LocalizationStrings.InJob.InJob.AreYouSureStopProcessing,
                            Core.LocalizationStrings.Generic.GenericStrings.Ok,
                            Core.LocalizationStrings.Generic.GenericStrings.Cancel,
                            null,
                            () => ConfirmCancelProcessing(resourceId),
                            null, null);

            alert.Show();
        }

        #endregion

        /// <summary>
        /// Changes are ignored while the activity finishes or the fragment is removed or hidden, so
        /// no view is touched after teardown.
        /// </summary>
        protected override void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (Activity.IsFinishing)
                return;

            if (IsRemoving || !IsVisible)
                return;

            switch (e.PropertyName)
            {
                // Both add areas are restyled, although only the one for the step type is made
                // visible.
                case nameof(ViewModel.ValidationFailed):
                    if (ViewModel.ValidationFailed)
                    {
                        _layoutTapToAddPhoto.SetBackgroundResource(Resource.Drawable.dotted_border_red);
                        _layoutTapToAddVideo.SetBackgroundResource(Resource.Drawable.dotted_border_red);
                    }
                    else if (ViewModel.ValidationFailed == false)
                    {
                        _layoutTapToAddPhoto.SetBackgroundResource(Resource.Drawable.dotted_border);
                        _layoutTapToAddVideo.SetBackgroundResource(Resource.Drawable.dotted_border);
                    }
                    break;

                // A replaced item list is pushed to the adapter; changes inside the list are not
                // observed here.
                case nameof(ViewModel.MediaItems):
                    _listAdapter.SetItems(ViewModel.MediaItems);
                    break;
            };
        }

        /// <summary>
        /// Tints the add icons with the repeat-step accent in a loop step and with the primary
        /// accent otherwise.
        /// </summary>
        protected override void SetColors()
        {
            if (InJobActivity.IsLoopStep)
            {
                _imageTapToAddPhoto.Drawable.ApplyColourFilter(ContextCompat.GetColor(Context, Resource.Color.workflo_accent_repeat_step));
                _imageTapToAddVideo.Drawable.ApplyColourFilter(ContextCompat.GetColor(Context, Resource.Color.workflo_accent_repeat_step));

                _layoutTapToAddPhoto.Background = ContextCompat.GetDrawable(Context, Resource.Drawable.icon_custom_background_repeat_step);
                _layoutTapToAddVideo.Background = ContextCompat.GetDrawable(Context, Resource.Drawable.icon_custom_background_repeat_step);
            }

            else
            {
                _imageTapToAddPhoto.Drawable.ApplyColourFilter(ContextCompat.GetColor(Context, Resource.Color.workflo_accent_primary_recommended));
                _imageTapToAddVideo.Drawable.ApplyColourFilter(ContextCompat.GetColor(Context, Resource.Color.workflo_accent_primary_recommended));

                _layoutTapToAddPhoto.Background = ContextCompat.GetDrawable(Context, Resource.Drawable.icon_custom_background_repeat_step);
                _layoutTapToAddVideo.Background = ContextCompat.GetDrawable(Context, Resource.Drawable.icon_custom_background_repeat_step);
            }
        }

        #region Private Methods

        /// <summary>
        /// Resolves the content URI to a file path through MediaStore. A null or missing path fails
        /// File.Exists and shows an alert without saving. The extension runs from the last dot,
        /// e.g. "/DCIM/IMG_1.jpeg" gives ".jpeg".
        /// </summary>
        private async Task SaveStreamResourceAsync(Android.Net.Uri resourceUri)
        {
            string filepath = GetUriFilePath(Context, resourceUri);

            if (!File.Exists(filepath))
            {
                ShowAlert(3);
                return;
            }

            string extension = filepath.Substring(filepath.LastIndexOf(".", StringComparison.InvariantCulture));

            // The token source is registered before the stream opens, so OnDestroyView or
            // ConfirmCancelProcessing can cancel the save while it runs.
            _cancellationTokenSources.Add(_resourceId, new CancellationTokenSource());

            using (var stream = Activity.ContentResolver.OpenInputStream(resourceUri))
            {
                // A local copy keeps this save tied to its own id, even if _resourceId changes
                // during the await.
                var newResourceId = _resourceId;
                try
                {
                    // Only a true result removes the entry and marks processing complete.
                    if (await ViewModel.SaveStreamResourceAsync(newResourceId, stream, extension, _cancellationTokenSources.FirstOrDefault(x => x.Key == newResourceId).Value.Token))
                    {
                        _cancellationTokenSources.Remove(newResourceId);
                        ViewModel.ProcessingCompleted(newResourceId);
                    }
                }
                catch (OperationCanceledException)
                {
                    // Cancellation, whether from leaving the screen or from the user, only drops
                    // the entry; any other exception is not caught here.
                    _cancellationTokenSources.Remove(newResourceId);
                }
            }
        }

        /// <summary>
        /// Falls back to the activity's no-handler alert when the viewer component reports it
        /// cannot open the path.
        /// </summary>
        private void OpenGivenFile(string filePath)
        {
            if (_fileViewerComponent.CanOpen(filePath))
                _fileViewerComponent.Open(filePath);
            else
                InJobActivity.NoActivityFoundAlert();
        }

        private void SetText()
        {
            _labelTapToAddPhoto.Text = Core.LocalizationStrings.InJob.InJob.TapToTakePhoto;
            _labelTapToAddVideo.Text = Core.LocalizationStrings.InJob.InJob.TapToCaptureVideo;
        }

        /// <summary>
        /// A fresh sheet layout is inflated for each tap; its button handlers are attached here and
        /// removed in DismissDialog, so old buttons keep no references.
        /// </summary>
        private void LayoutTapToAddPhotoVideo_Click(object sender, EventArgs e)
        {
            View view = LayoutInflater.Inflate(Resource.Layout.media_bottom_sheet, null);
            _buttonCapturePhotoVideo = view.FindViewById<Button>(Resource.Id.button_capture_photo_video);
            _buttonChooseFromGallery = view.FindViewById<Button>(Resource.Id.button_choose_from_gallery);

            switch (ViewModel.AnalyticsStepName)
            {
                case PhotoAnalyticsStepName:
                    _buttonCapturePhotoVideo.Text = Core.LocalizationStrings.InJob.InJob.TakePhoto;
                    break;

                case VideoAnalyticsStepName:
                    _buttonCapturePhotoVideo.Text = Core.LocalizationStrings.InJob.InJob.CaptureVideo;
                    break;
            }

            _buttonChooseFromGallery.Text = Core.LocalizationStrings.InJob.InJob.ChooseExisting;

            _buttonCapturePhotoVideo.Click += ButtonCapturePhotoVideo_Click;
            _buttonChooseFromGallery.Click += ButtonChooseFromGallery_Click;

            _bottomSheet.SetContentView(view);
            _bottomSheet.Show();
        }

        /// <summary>
        /// The callback is stored before the check, so if permissions must be requested, a grant
        /// reruns this same action; when they are already granted, it runs at once.
        /// </summary>
        private void ButtonCapturePhotoVideo_Click(object sender, EventArgs e)
        {
            _onRequestedPermissionResult = CaptureMediaFromCamera;

            if (CheckPermissions())
                CaptureMediaFromCamera();
        }

        private void ButtonChooseFromGallery_Click(object sender, EventArgs e)
        {
            _onRequestedPermissionResult = CaptureMediaFromGallery;

            if (CheckPermissions())
                CaptureMediaFromGallery();
        }

        /// <summary>
        /// Unknown step names are treated as photo capture. The new id names the output file in the
        /// resource folder, which the camera app writes to directly.
        /// </summary>
        private void CaptureMediaFromCamera()
        {
            InJobActivity.CancelInboundDataSync();

            string extension;
            string intent;
            switch (ViewModel.AnalyticsStepName)
            {
                case PhotoAnalyticsStepName:
                    extension = ExtensionJpeg;
                    intent = MediaStore.ActionImageCapture;
                    break;

                case VideoAnalyticsStepName:
                    extension = ExtensionMp4;
                    intent = MediaStore.ActionVideoCapture;
                    break;

                default:
                    extension = ExtensionJpeg;
                    intent = MediaStore.ActionImageCapture;
                    break;
            }

            _resourceId = Guid.NewGuid();

            Java.IO.File file = new Java.IO.File(_resourceFolder, string.Format("{0}{1}", _resourceId, extension));
            Android.Net.Uri uri = Android.Net.Uri.FromFile(file);

            if ((int)Build.VERSION.SdkInt >= 24)
            {
                uri = AndroidX.Core.Content.FileProvider.GetUriForFile(
                    Context,
                    Context.ApplicationContext.PackageName + ".provider",
                    file);
            }

            Intent intentCapturePhotoVideo = new Intent(intent);
            intentCapturePhotoVideo.PutExtra(MediaStore.ExtraOutput, uri);

            if (ViewModel.IsOptimiseMediaUploadEnabled && ViewModel.AnalyticsStepName == VideoAnalyticsStepName)
            {
                // The low quality mode applies only to video; photo capture ignores the setting.
                intentCapturePhotoVideo.PutExtra(MediaStore.ExtraVideoQuality, LowQualityVideoMode);
            }

            StartActivityForResult(
                intentCapturePhotoVideo,
                CameraRequestCode);

            // The sheet is closed after the launch so it is gone when the fragment returns.
            DismissDialog();
        }

        /// <summary>
        /// Picks the MIME filter from the step type and launches a pick intent; its result is
        /// handled in the gallery case of OnActivityResult.
        /// </summary>
        private void CaptureMediaFromGallery()
        {
            InJobActivity.CancelInboundDataSync();

            string type;
            switch (ViewModel.AnalyticsStepName)
            {
                case PhotoAnalyticsStepName:
                    type = MimeTypeImage;
                    break;

                case VideoAnalyticsStepName:
                    type = MimeTypeVideo;
                    break;

                default:
                    type = ExtensionJpeg;
                    break;
            }

            // The new id is read back by SaveStreamResourceAsync as the key for the imported file.
            _resourceId = Guid.NewGuid();

            Intent intentCaptureFromGallery = new Intent(Intent.ActionPick);
            intentCaptureFromGallery.SetType(type);

            StartActivityForResult(
                intentCaptureFromGallery,
                GalleryRequestCode);

            DismissDialog();
        }

        /// <summary>
        /// Returns true only when both storage write and camera permissions are already granted.
        /// Otherwise it requests both and returns false, and the answer arrives in
        /// OnRequestPermissionsResult.
        /// </summary>
        private bool CheckPermissions()
        {
            bool result = false;

            if (ContextCompat.CheckSelfPermission(Activity, global::Android.Manifest.Permission.WriteExternalStorage) != (int)Permission.Granted ||
                ContextCompat.CheckSelfPermission(Activity, global::Android.Manifest.Permission.Camera) != (int)Permission.Granted)
            {
                    RequestPermissions(
                        new string[] { global::Android.Manifest.Permission.WriteExternalStorage, global::Android.Manifest.Permission.Camera },
                        CameraAndExternalStoragePermissionsRequestCode);
            } 
            else
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Unhooks the current sheet's buttons before dismissing. The buttons are set whenever this
        /// runs, since only their click handlers lead here.
        /// </summary>
        private void DismissDialog()
        {
            if (_bottomSheet != null)
            {
                _buttonCapturePhotoVideo.Click -= ButtonCapturePhotoVideo_Click;
                _buttonChooseFromGallery.Click -= ButtonChooseFromGallery_Click;
                _bottomSheet.Dismiss();
            }
        }

        /// <summary>
        /// Reads the MediaStore data column of the first row. It returns null when the query gives
        /// no cursor or no rows, and the finally block closes the cursor even after the early
        /// return.
        /// </summary>
        private string GetUriFilePath(Context context, Android.Net.Uri uri)
        {
            ICursor cursor = null;
            string column = MediaStore.MediaColumns.Data;
            string[] projection = { column };

            try
            {
                cursor = context.ContentResolver.Query(uri, projection, null, null, null);
                if (cursor != null && cursor.MoveToFirst())
                {
                    int index = cursor.GetColumnIndexOrThrow(column);
                    return cursor.GetString(index);
                }
            }
            finally
            {
                if (cursor != null)
                    cursor.Close();
            }

            return null;
        }

        /// <summary>
        /// Runs only from the OK action of the delete dialog; removal of the file is left to the
        /// view model.
        /// </summary>
        private void ConfirmDeleteResource(Guid resourceId)
        {
            ViewModel.DeleteResource(resourceId);
        }

        /// <summary>
        /// For an id with no pending save, FirstOrDefault yields a default pair whose Value is
        /// null, so the null-conditional call skips the cancel.
        /// </summary>
        private void ConfirmCancelProcessing(Guid resourceId)
        {
            ViewModel.CancelProcessing(resourceId);
            _cancellationTokenSources.FirstOrDefault(x => x.Key == resourceId).Value?.Cancel();
        }

        /// <summary>
        /// One adapter is created and attached only to the list for the step type; for other names
        /// it is created but attached to no list.
        /// </summary>
        private void SetLayout()
        {
            LinearLayoutManager layoutManager = new LinearLayoutManager(Context, LinearLayoutManager.Vertical, false);
            _listAdapter = new MediaListItemAdapter(Activity, this, InJobActivity.IsLoopStep, _assetFileType);

            switch (ViewModel.AnalyticsStepName)
            {
                case PhotoAnalyticsStepName:
                    {
                        _mediaListPhoto.SetLayoutManager(layoutManager);
                        _mediaListPhoto.HasFixedSize = true;
                        _mediaListPhoto.SetAdapter(_listAdapter);
                        break;
                    }

                case VideoAnalyticsStepName:
                    {
                        _mediaListVideo.SetLayoutManager(layoutManager);
                        _mediaListVideo.HasFixedSize = true;
                        _mediaListVideo.SetAdapter(_listAdapter);
                        break;
                    }
            }           
        }

        /// <summary>
        /// Shows only the add area and list for the step type; the other pair keeps the visibility
        /// set in the layout file.
        /// </summary>
        private void SetViewForStepType()
        {
            switch (ViewModel.AnalyticsStepName)
            {
                case PhotoAnalyticsStepName:
                    {
                        _layoutTapToAddPhoto.Visibility = ViewStates.Visible;
                        _mediaListPhoto.Visibility = ViewStates.Visible;
                        break;
                    }

                case VideoAnalyticsStepName:
                    {
                        _layoutTapToAddVideo.Visibility = ViewStates.Visible;
                        _mediaListVideo.Visibility = ViewStates.Visible;
                        break;
                    }
            }
        }
        #endregion
    }
}
