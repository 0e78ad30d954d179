/*
 * Shows a procedure step that collects photos or videos: it renders the step text, lets the user
 * capture media with the device camera app into the step's resource folder, summarises attached
 * items as counts or thumbnails, and opens a list screen for deleting items or a viewer for one
 * item. Capture works in two steps. The add button records a GUID file name and extension, then
 * launches the camera. OnActivityResult rebuilds the same path and hands it to the view model.
 * When camera or storage permission is missing, the capture action is stored and run after the
 * permission result. Click handlers are attached in OnStart and removed in OnStop, and view-model
 * change events refresh the media summary.
 */
using System;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Media;
using Android.OS;
using Android.Provider;
using Android.Views;
using Android.Widget;
using Autofac;
using WorkfloPlus.Core;
using WorkfloPlus.Core.LocalizationStrings.Generic;
using WorkfloPlus.Core.LocalizationStrings.InJob;
using WorkfloPlus.Core.ViewModels.ProcedureSteps;
using WorkfloPlus.Core.ViewModels.Support;
using WorkfloPlus.Core.ViewUtilities;
using WorkfloPlus.Realwear.Activities.Navigation;
using AndroidX.Core.Content;
using Cyriro.Mobile.Application.Support.Extensions;
using Cyriro.Mobile.Application.Support.Extensions.Droid;
using Cyriro.Mobile.Application.Support.Logging;
using Cyriro.Mobile.Components.FileViewer;
using Presentation.Droid.Alerts;

namespace WorkfloPlus.Realwear.Fragments.ProcedureSteps
{
    /// <summary>
    /// Implements the global layout listener so the description can be re-measured after each
    /// layout pass, and IAlert so the view model can ask this fragment to show alerts by id.
    /// </summary>
    public class MediaStepFragment : BaseStepFragment<MediaStepViewModel>, ViewTreeObserver.IOnGlobalLayoutListener, IAlert
    {
        /// <summary>
        /// Passed as both width and height to GetRoundedThumbnail when a single photo or video
        /// thumbnail is shown.
        /// </summary>
        private const int ImageSize = 83;
        /// <summary>
        /// Request codes let OnActivityResult tell a media-list return from a camera return.
        /// </summary>
        private const int MediaListRequestCode = 1426;
        private const int CameraRequestCode = 1271;

        /// <summary>
        /// Matched in OnRequestPermissionsResult; any other code goes to the base class.
        /// </summary>
        private const int MediaStepPermissionsRequestCode = 1556;

        /// <summary>
        /// Multiplied by display density before use; at density 2.0 this gives a 10 pixel margin on
        /// each side of a single thumbnail.
        /// </summary>
        private const int ThumbnailPadding = 5;

        private const string ExtensionJpeg = ".jpg";
        private const string ExtensionMp4 = ".mp4";

        private RelativeLayout _layoutNoMedia;
        private RelativeLayout _layoutMedia;
        private ImageView _imagePhotoCount;
        private ImageView _imageVideoCount;
        private ImageView _imageAudioCount;
        private TextView _labelPhotoCount;
        private TextView _labelVideoCount;
        private TextView _labelAudioCount;
        private Button _buttonReadMore;
        private Button _buttonAddMedia;
        private Button _buttonManageMedia;
        private Button _buttonViewItem;
        private TextView _labelAddMedia;

        /// <summary>
        /// Set by the add-photo or add-video click before permissions are checked, and invoked once
        /// all requested permissions are granted.
        /// </summary>
        private Action _onRequestedPermissionResult;

        /// <summary>
        /// Folder that receives captured files, created in OnCreateView if absent.
        /// </summary>
        private Java.IO.File _resourceFolder;
        private IAssetFileType _assetFileType;

        /// <summary>
        /// The id and extension of the capture in progress. They are written just before the camera
        /// is launched and read back in OnActivityResult to locate the file the camera wrote.
        /// </summary>
        private Guid _resourceId = Guid.Empty;
        private string _resourceExtension = ExtensionJpeg;

        private IFileViewerComponent _fileViewerComponent;
        
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var root = inflater.Inflate(Resource.Layout.Fragment_ProcedureStep_Media, container, false);

            // Classifies each media path as image, video or audio when SetMediaView counts items.
            _assetFileType = App.Container.Resolve<IAssetFileType>();

            _buttonReadMore = root.FindViewById<Button>(Resource.Id.ButtonReadMore);
            _buttonAddMedia = root.FindViewById<Button>(Resource.Id.ButtonAddMedia);
            _buttonManageMedia = root.FindViewById<Button>(Resource.Id.ButtonManageMedia);
            _buttonViewItem = root.FindViewById<Button>(Resource.Id.ButtonViewItem);
            // These labels belong to the base step fragment and must be assigned before SetText
            // and CheckDescriptionLength use them.
            LabelTitle = root.FindViewById<TextView>(Resource.Id.LabelTitle); 
            LabelDescription = root.FindViewById<TextView>(Resource.Id.LabelDescription);
            LabelValidationInfo = root.FindViewById<TextView>(Resource.Id.LabelValidationInfo);
            _labelAddMedia = root.FindViewById<TextView>(Resource.Id.LabelAddMedia);
            _layoutNoMedia = root.FindViewById<RelativeLayout>(Resource.Id.LayoutNoMedia);
            _layoutMedia = root.FindViewById<RelativeLayout>(Resource.Id.LayoutMedia);
            _imagePhotoCount = root.FindViewById<ImageView>(Resource.Id.ImagePhotoCount);
            _imageVideoCount = root.FindViewById<ImageView>(Resource.Id.ImageVideoCount);
            _imageAudioCount = root.FindViewById<ImageView>(Resource.Id.ImageAudioCount);
            _labelPhotoCount = root.FindViewById<TextView>(Resource.Id.LabelPhotoCount);
            _labelVideoCount = root.FindViewById<TextView>(Resource.Id.LabelVideoCount);
            _labelAudioCount = root.FindViewById<TextView>(Resource.Id.LabelAudioCount);
            
            try
            {
                if (Build.VERSION.SdkInt >= BuildVersionCodes.N)
                {
                    StrictMode.SetVmPolicy(new StrictMode.VmPolicy.Builder().Build());
                }
            }
            catch (Exception ex)
            {
                App.Container.Resolve<ILogger>().Error("Error invoking DeathOnFileUriExposure", ex);
            }

            if (ViewModel == null)
            {
                // Only assign a new ViewModel if this fragment is being recreated
                ViewModel = (MediaStepViewModel)InJobActivity.GetCurrentViewModel();
            }

            // Paired with the unsubscribe in OnDestroyView so a destroyed view is no longer
            // updated.
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
            _resourceFolder = new Java.IO.File(ViewModel.ResourceFolderPath);

            // Ensure the Resources path exists
            Directory.CreateDirectory(_resourceFolder.AbsolutePath);

            _fileViewerComponent = App.Container.Resolve<IFileViewerComponent>();

            // Registration comes before Initialize, so the view model already has this fragment as
            // its alert host during initialisation.
            ViewModel.RegisterHostCapability(this);
            ViewModel.Initialize();

            // Text is set before SetMediaView because the media summary and manage button depend
            // on MediaItems only, not on the labels.
            SetText();
            SetMediaView();
            SetManageMediaVisibility();

            // Calculate the maximum lines to show in the view description before the See More button appears.
            LabelDescription.ViewTreeObserver.AddOnGlobalLayoutListener(this);

            return root;
        }

        /// <summary>
        /// Adds handlers here and removes them in OnStop, so each start and stop pair balances and
        /// handlers do not stack across restarts.
        /// </summary>
        public override void OnStart()
        {
            base.OnStart();

            // Register Media step buttons
            _buttonReadMore.Click += ButtonReadMore_Click;
            _buttonManageMedia.Click += ButtonManageMedia_Click;
            _buttonViewItem.Click += ViewItem_Click;

            // Register correct add button function according to type of media
            SetAddButtonOnClick();
        }

        /// <summary>
        /// The media list screen and the camera app both return through resume, so counts are
        /// refreshed here.
        /// </summary>
        public override void OnResume()
        {
            base.OnResume();

            // Update current Media Items on resume give us the correct count on return from capture screen
            SetMediaView();
            SetManageMediaVisibility();
        }

        public override void OnStop()
        {
            base.OnStop();

            // Unregister all buttons from functions in preparation for self destruct
            _buttonReadMore.Click -= ButtonReadMore_Click;
            _buttonManageMedia.Click -= ButtonManageMedia_Click;
            // Both add handlers are removed so that whichever one SetAddButtonOnClick attached is
            // detached.
            _buttonAddMedia.Click -= ButtonAddPhoto_Click;
            _buttonAddMedia.Click -= ButtonAddVideo_Click;
            _buttonViewItem.Click -= ViewItem_Click;
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();

            // Stop measuring the description length
            LabelDescription.ViewTreeObserver.RemoveOnGlobalLayoutListener(this);

            if (ViewModel != null)
            {
                ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
            }
        }

        /// <summary>
        /// Only OK results for the two request codes are handled. A cancelled capture therefore
        /// saves nothing, even if the camera app left a file in the folder.
        /// </summary>
        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            // The media list returns the surviving items. All resources are cleared, then each
            // survivor is saved again by id with an empty path. For example, with three items and
            // one deleted, the list returns two, giving one delete-all and two SaveResource calls.
            if (resultCode == (int) Result.Ok && requestCode == MediaListRequestCode)
            {
                // Handle media deletion
                MediaListNavigation.ExtractParametersFromResultIntent(data, out var mediaItems);

                ViewModel.DeleteAllResources();
                foreach (var item in mediaItems)
                {
                    ViewModel.SaveResource(item.ResourceId, "");
                }
            }
            else if (resultCode == (int) Result.Ok && requestCode == CameraRequestCode)
            {
                // Resource captured
                var resourceFilePath = Path.Combine(_resourceFolder.AbsolutePath, $"{_resourceId}{_resourceExtension}");

                // File may still be used by the media capture app. Ensure it's released before importing the capture.
                new FileInfo(resourceFilePath).WaitToBeUnlocked();

                // The id saved here is the same one that named the file at launch time.
                ViewModel.SaveResource(_resourceId, resourceFilePath);
            }
        }

        /// <summary>
        /// Permissions are requested together in CheckPermissions, so the capture runs only if
        /// every returned result is Granted; otherwise an alert explains which permissions are
        /// needed.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            if (requestCode == MediaStepPermissionsRequestCode)
            {
                if (grantResults.All(x => x == Permission.Granted))
                {
                    // Runs the capture action stored by the click that triggered this request.
                    _onRequestedPermissionResult();
                }
                else
                {
                    PermissionsRequiredAlert.ShowPermissionRequiredAlert(InJobActivity, GenericStrings.PermissionRequiredAlertTitle, GenericStrings.CameraAndExternalStoragePermissionsDeniedAlertText, GenericStrings.PermissionRequiredAlertSettingsButton, GenericStrings.Cancel);
                }
            }
            else
            {
                base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            }
        }

        /// <summary>
        /// Fires on every layout pass of the description's view tree until the listener is removed
        /// in OnDestroyView.
        /// </summary>
        public void OnGlobalLayout()
        {
            CheckDescriptionLength();
        }

        /// <summary>
        /// Ids other than the two view-model constants are ignored.
        /// </summary>
        public void ShowAlert(int id)
        {
            switch (id)
            {
                case MediaStepViewModel.UnableToSaveGalleryImageAlertId:
                    AlertFactory.GetAlert(Activity, InJob.UnableToSaveItemTitle, InJob.UnableToSaveItemMessage, GenericStrings.Ok).Show();
                    break;
                case MediaStepViewModel.CannotOpenFileFromGalleryAlertId:
                    AlertFactory.GetAlert(Activity, GenericStrings.Error, GenericStrings.UnableToOpenFile, GenericStrings.Ok).Show();
                    break;
            }
        }

        /// <summary>
        /// Only a MediaItems change refreshes the summary and manage button; other property changes
        /// are not handled here.
        /// </summary>
        protected override void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(MediaStepViewModel.MediaItems))
            {
                SetMediaView();
                SetManageMediaVisibility();
            }
        }

        /// <summary>
        /// The view item button always reads as item 1 because it opens the first media item.
        /// </summary>
        private void SetText()
        {
            LabelTitle.Text = ViewModel.Title;
            LabelDescription.Text = ViewModel.Description;
            _labelAddMedia.Text = ViewModel.AddMediaText;
            _buttonReadMore.Text = GenericStrings.FullDescriptionButtonLabel;
            _buttonViewItem.Text = string.Format(InJob.ViewItem, 1);
            
            SetMediaButtonsText();
        }

        /// <summary>
        /// Only photo and video media types set these texts; any other type leaves the layout's
        /// text in place.
        /// </summary>
        private void SetMediaButtonsText()
        {
            switch (ViewModel.MediaType)
            {
                case Media.Photo:
                    _buttonAddMedia.Text = InJob.CapturePhoto;
                    _buttonManageMedia.Text = InJob.ViewPhotos;
                    break;
                case Media.Video:
                    _buttonAddMedia.Text = InJob.CaptureVideo;
                    _buttonManageMedia.Text = InJob.ViewVideos;
                    break;
            }
        }

        /// <summary>
        /// Must run after OnStop has removed the previous handler, otherwise a restart would attach
        /// a second one. The returned string is always empty.
        /// </summary>
        private string SetAddButtonOnClick()
        {
            var marker = string.Empty;

            if (ViewModel?.MediaType != null)
            {
                switch (ViewModel.MediaType)
                {
                    case Media.Video:
                        _buttonAddMedia.Click += ButtonAddVideo_Click;
                        break;
                    case Media.Photo:
                        _buttonAddMedia.Click += ButtonAddPhoto_Click;
                        break;
                }
            }

            return marker;
        }

        /// <summary>
        /// Summarises MediaItems by asset type. The view button starts enabled and is disabled when
        /// there are no items or when photos or videos number more than one. For example, one photo
        /// plus one video keeps it enabled, while two photos disable it. Audio items never affect
        /// it.
        /// </summary>
        private void SetMediaView()
        {
            // The validation label takes no space unless there is non-blank validation text.
            LabelValidationInfo.Visibility = string.IsNullOrWhiteSpace(ViewModel?.ValidationInfoText) ? ViewStates.Gone : ViewStates.Visible;
            
            if (ViewModel.MediaItems.Any())
            {
                // There are media items. Show them.
                _layoutNoMedia.Visibility = ViewStates.Gone;
                _layoutMedia.Visibility = ViewStates.Visible;

                // Each item's path is classified once per count, so every item is checked three
                // times.
                var photoCount = ViewModel.MediaItems.Count(m => _assetFileType.GetAssetType(m.Path) == AssetType.Image);
                var videoCount = ViewModel.MediaItems.Count(m => _assetFileType.GetAssetType(m.Path) == AssetType.Video);
                var audioCount = ViewModel.MediaItems.Count(m => _assetFileType.GetAssetType(m.Path) == AssetType.Audio);

                _buttonViewItem.Enabled = true;

                if (photoCount > 0)
                {
                    // Fresh layout parameters on each call keep margins from an earlier single or
                    // multiple layout from carrying over.
                    var photoImageLayoutParameters = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);

                    photoImageLayoutParameters.AddRule(LayoutRules.CenterVertical);

                    Drawable imagePlaceholder;
                    
                    if (photoCount == 1)
                    {
                        // Decodes the only image from its file and scales it to ImageSize square,
                        // with rounded corners sized by the dimension resource.
                        imagePlaceholder = BitmapFactory.DecodeFile(ViewModel.MediaItems.First(m => _assetFileType.GetAssetType(m.Path) == AssetType.Image).Path).GetRoundedThumbnail(ImageSize, ImageSize, global::Android.App.Application.Context.Resources.GetDimension(Resource.Dimension.ViewResourceRounderCornerSize));
                        var imagePadding = (int)(ThumbnailPadding * Resources.DisplayMetrics.Density);
                        photoImageLayoutParameters.SetMargins(imagePadding, imagePadding, imagePadding, imagePadding);
                        _labelPhotoCount.Text = string.Format(InJob.ViewItem, 1);
                    }
                    else
                    {
                        // With several photos only a left margin is set, taken from the dimension
                        // resource and multiplied by density.
                        var imageLeftMargin = (int)(Resources.GetDimension(Resource.Dimension.MediaStepLeftButtonItemRightMargin) * Resources.DisplayMetrics.Density);

                        photoImageLayoutParameters.SetMargins(imageLeftMargin, 0, 0, 0);
                        
                        // A generic icon replaces the thumbnail, and the label reads as the count
                        // followed by the localised word, such as "3 Photos".
                        imagePlaceholder = Resources.GetDrawable(Resource.Mipmap.icon_image_multiple, null);
                        _labelPhotoCount.Text = $"{photoCount} {InJob.Photos}";
                        _buttonViewItem.Enabled = false;
                    }

                    _imagePhotoCount.LayoutParameters = photoImageLayoutParameters;

                    _imagePhotoCount.SetImageDrawable(imagePlaceholder);
                    _labelPhotoCount.Visibility = ViewStates.Visible;
                    _imagePhotoCount.Visibility = ViewStates.Visible;
                }
                else
                {
                    _labelPhotoCount.Visibility = ViewStates.Gone;
                    _imagePhotoCount.Visibility = ViewStates.Gone;
                }

                if (videoCount > 0)
                {
                    var videoImageLayoutParameters = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);

                    videoImageLayoutParameters.AddRule(LayoutRules.CenterVertical);

                    Drawable imagePlaceholder;
                    
                    if (videoCount == 1)
                    {
                        // Builds a mini thumbnail from the single video. The null-conditional
                        // means that if no thumbnail can be produced, the drawable is null and the
                        // image view is left empty.
                        imagePlaceholder = ThumbnailUtils
                            .CreateVideoThumbnail(
                                ViewModel.MediaItems.First(m => _assetFileType.GetAssetType(m.Path) == AssetType.Video)
                                    .Path, ThumbnailKind.MiniKind)
                            ?.GetRoundedThumbnail(ImageSize, ImageSize,
                                global::Android.App.Application.Context.Resources.GetDimension(Resource
                                    .Dimension.ViewResourceRounderCornerSize));
                        var imagePadding = (int)(ThumbnailPadding * Resources.DisplayMetrics.Density);

                        videoImageLayoutParameters.SetMargins(imagePadding, imagePadding, imagePadding, imagePadding);
                        _labelVideoCount.Text = string.Format(InJob.ViewItem, 1);
                    }
                    else
                    {
                        var imageLeftMargin = (int)(Resources.GetDimension(Resource.Dimension.MediaStepLeftButtonItemRightMargin) * Resources.DisplayMetrics.Density);

                        videoImageLayoutParameters.SetMargins(imageLeftMargin, 0, 0, 0);
                        
                        imagePlaceholder = Resources.GetDrawable(Resource.Mipmap.icon_video_multiple, null);
                        _labelVideoCount.Text = $"{videoCount} {InJob.Videos}";
                        _buttonViewItem.Enabled = false;
                    }

                    _imageVideoCount.LayoutParameters = videoImageLayoutParameters;

                    _imageVideoCount.SetImageDrawable(imagePlaceholder);
                    _labelVideoCount.Visibility = ViewStates.Visible;
                    _imageVideoCount.Visibility = ViewStates.Visible;
                }
                else
                {
                    _labelVideoCount.Visibility = ViewStates.Gone;
                    _imageVideoCount.Visibility = ViewStates.Gone;
                }

                // Audio shows only a number, with no thumbnail or word.
                if (audioCount > 0)
                {
                    _labelAudioCount.Text = $"{audioCount}";
                    _labelAudioCount.Visibility = ViewStates.Visible;
                    _imageAudioCount.Visibility = ViewStates.Visible;
                }
                else
                {
                    _labelAudioCount.Visibility = ViewStates.Gone;
                    _imageAudioCount.Visibility = ViewStates.Gone;
                }
            }
            else
            {
                // With no items the empty-state layout replaces the summary.
                _layoutNoMedia.Visibility = ViewStates.Visible;
                _layoutMedia.Visibility = ViewStates.Gone;
                _buttonViewItem.Enabled = false;
            }
        }

        /// <summary>
        /// Invisible rather than Gone keeps the button's space in the layout, so nearby views do
        /// not shift when the first item is added.
        /// </summary>
        private void SetManageMediaVisibility()
        {
            if (ViewModel?.MediaItems?.Any() == true)
            {
                _buttonManageMedia.Visibility = ViewStates.Visible;
            }
            else
            {
                _buttonManageMedia.Visibility = ViewStates.Invisible;
            }
        }

        /// <summary>
        /// Works out how many whole lines fit in the measured height. For example, a height of 200
        /// with a line height of 48 gives 4 by integer division, and a line height of 0 is treated
        /// as 1 line to avoid dividing by zero.
        /// </summary>
        private void CheckDescriptionLength()
        {
            var viewHeight = LabelDescription.MeasuredHeight;
            var lineHeight = LabelDescription.LineHeight;
            var maxLines = lineHeight == 0 ? 1 : viewHeight / lineHeight;

            // Layout is null before the first layout, so OnPreDraw is called to build it before
            // Layout is read below.
            if (LabelDescription.Layout == null)
            {
                LabelDescription.OnPreDraw();
            }

            // MaxLines is only ever lowered, never raised. Because this runs on every layout pass,
            // a limit of 10 with room for 4 becomes 4 and then stays there.
            if (maxLines >= 1 && maxLines < LabelDescription.MaxLines)
            {
                LabelDescription.SetMaxLines(maxLines);
            }

            // The read-more button is hidden when the text needs fewer lines than the limit, or
            // when the last allowed line has no ellipsis, meaning the whole text is visible.
            if (LabelDescription.Layout.LineCount < LabelDescription.MaxLines || LabelDescription.Layout.GetEllipsisCount(LabelDescription.MaxLines - 1) == 0)
            {
                _buttonReadMore.Visibility = ViewStates.Gone;
                SetHelpCommands(false);
            }
            else
            {
                _buttonReadMore.Visibility = ViewStates.Visible;
                SetHelpCommands(true);
            }
        }

        /// <summary>
        /// The first flag says whether a full description is available; one other position is set
        /// according to media type and whether items exist. Other media types leave the help
        /// unchanged.
        /// </summary>
        private void SetHelpCommands(bool showFullDescription)
        {
            switch (ViewModel.MediaType)
            {
                case Media.Photo:
                    if (ViewModel.MediaItems.Any())
                    {
                        InJobActivity.SetHelp(showFullDescription, false, false, false, true, false, false, false, false);
                    }
                    else
                    {
                        InJobActivity.SetHelp(showFullDescription, false, false, false, false, true, false, false, false);
                    }
                    break;
                case Media.Video:
                    if (ViewModel.MediaItems.Any())
                    {
                        InJobActivity.SetHelp(showFullDescription, false, false, false, false, false, false, true, false);
                    }
                    else
                    {
                        InJobActivity.SetHelp(showFullDescription, false, false, false, false, false, false, false, true);
                    }
                    break;
            }
        }

        /// <summary>
        /// The title is passed for both of the first two navigation parameters.
        /// </summary>
        private void ButtonReadMore_Click(object sender, EventArgs e)
        {
            InJobActivity.OnUserInteraction();
            StartActivity(TextDetailActivityNavigation.CreateNavigationIntent(Context, ViewModel.Title, ViewModel.Title, ViewModel.Description));
        }

        /// <summary>
        /// The list's result returns through OnActivityResult under MediaListRequestCode, where
        /// deletions are applied.
        /// </summary>
        private void ButtonManageMedia_Click(object sender, EventArgs e)
        {
            InJobActivity.OnUserInteraction();
            StartActivityForResult(MediaListNavigation.CreateNavigationIntent(Context, ViewModel.MediaItems, ViewModel.MediaType), MediaListRequestCode);
        }

        /// <summary>
        /// The action is stored before the check, so a permission grant later resumes this same
        /// video capture.
        /// </summary>
        private void ButtonAddVideo_Click(object sender, EventArgs e)
        {
            Activity.OnUserInteraction();
            _onRequestedPermissionResult = () => CaptureVideoFromCamera();
            if (CheckPermissions())
            {
                CaptureVideoFromCamera();
            }
        }
        
        /// <summary>
        /// Same flow as the video handler, storing a photo capture instead.
        /// </summary>
        private void ButtonAddPhoto_Click(object sender, EventArgs e)
        {
            Activity.OnUserInteraction();
            _onRequestedPermissionResult = () => CaptureImageFromCamera();
            if (CheckPermissions())
            {
                CaptureImageFromCamera();
            }
        }

        /// <summary>
        /// Opens the first item in MediaItems, whatever its type. The button is enabled only when
        /// there is at most one photo and at most one video.
        /// </summary>
        private void ViewItem_Click(object sender, EventArgs e)
        {
            Activity.OnUserInteraction();
            if (_fileViewerComponent.CanOpen(ViewModel.MediaItems?[0]?.Path))
            {
                _fileViewerComponent.Open(ViewModel.MediaItems?[0]?.Path);
            }
            else
            {
                AlertFactory.GetAlert(InJobActivity, GenericStrings.UnableToOpenFile, GenericStrings.NoAssociatedAppInstalled, GenericStrings.Ok).Show();
            }
        }

        /// <summary>
        /// A new GUID per capture keeps each file name unique in the resource folder. The camera
        /// writes to the file URI given in ExtraOutput, and the result returns under
        /// CameraRequestCode.
        /// </summary>
        private void CaptureImageFromCamera()
        {
            _resourceId = Guid.NewGuid();
            _resourceExtension = ExtensionJpeg;
            var outputFileUri = Android.Net.Uri.FromFile(new Java.IO.File(_resourceFolder, $"{_resourceId}{_resourceExtension}"));
            var intent = new Intent(MediaStore.ActionImageCapture);

            intent.PutExtra(MediaStore.ExtraOutput, outputFileUri);

            StartActivityForResult(intent, CameraRequestCode);
        }

        private void CaptureVideoFromCamera()
        {
            _resourceId = Guid.NewGuid();
            _resourceExtension = ExtensionMp4;
            // The file name uses the MP4 constant directly, which is the same value just stored in
            // _resourceExtension, so OnActivityResult rebuilds a matching path.
            var outputFileUri = Android.Net.Uri.FromFile(new Java.IO.File(_resourceFolder, $"{_resourceId}{ExtensionMp4}"));
            var intent = new Intent(MediaStore.ActionVideoCapture);

            intent.PutExtra(MediaStore.ExtraOutput, outputFileUri);

            StartActivityForResult(intent, CameraRequestCode);
        }

        /// <summary>
        /// Returns true only when storage and camera are both already granted. Otherwise it
        /// requests both and returns false, leaving the capture to OnRequestPermissionsResult.
        /// </summary>
        private bool CheckPermissions()
        {
            bool verified = false;
            if ((ContextCompat.CheckSelfPermission(Context, Android.Manifest.Permission.WriteExternalStorage) != Permission.Granted) ||
                (ContextCompat.CheckSelfPermission(Context, Android.Manifest.Permission.Camera) != Permission.Granted))
            {
                RequestPermissions(new String[] { Android.Manifest.Permission.WriteExternalStorage, Android.Manifest.Permission.Camera }, MediaStepPermissionsRequestCode);
            }
            else
            {
                verified = true;
            }
            return verified;
        }
    }
}
