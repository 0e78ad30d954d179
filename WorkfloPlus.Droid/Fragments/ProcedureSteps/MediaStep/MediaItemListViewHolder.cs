/*
 * Binds one media item of a procedure step to a recycler row. The row shows either a processed
 * layout with a rounded thumbnail or an unprocessed layout with a spinner, label and cancel
 * button. SetItem stores the model, sets the label and layouts, and then draws an image or video
 * thumbnail when the path is not blank. Taps on the thumbnail or selection button, the delete
 * button and the cancel button go to the injected interaction listener with the model's path or
 * resource id. SetItem must run before any click or ProcessingCompleted call, because those read
 * the stored model.
 */
using System;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using AndroidX.RecyclerView.Widget;
using Autofac;
using Cyriro.Mobile.Application.Support.Logging;
using Cyriro.Mobile.Application.Support.Extensions.Droid;
using MoreLinq.Extensions;
using Presentation.Droid.Bitmap;
using RecyclerView = AndroidX.RecyclerView.Widget.RecyclerView;
using WorkfloPlus.Core;
using AndroidX.Core.Graphics.Drawable;
using WorkfloPlus.Core.ViewModels.Support;
using AndroidApplication = Android.App.Application;
using LocalizationStrings = WorkfloPlus.Core.LocalizationStrings;
using WorkfloPlus.Core.ViewUtilities;

// ReSharper disable once CheckNamespace
namespace WorkfloPlus.Droid.Fragments.ProcedureSteps.MediaStep
{
    public class MediaItemListViewHolder : RecyclerView.ViewHolder
    {
        private MediaItemModel _mediaItemModel;
        /// <summary>
        /// True only while ItemView_Click is running. It switches the label from "processing video"
        /// to "loading" and hides the cancel button.
        /// </summary>
        private bool _isLoading;
        private readonly RelativeLayout _layoutProcessedItem;
        private readonly RelativeLayout _layoutUnprocessedItem;
        private readonly Button _buttonItemSelection;
        private readonly ImageButton _buttonDeleteResource;
        private readonly ImageButton _buttonCancelProcessing;
        private readonly Context _context;
        private readonly int _thumbnailSize;
        private readonly IMediaInteractionListener _mediaInteractionListener;
        private readonly ImageView _imageThumbnail;
        private readonly TextView _labelProcessing;
        private readonly ProgressBar _progressProcessing;
        private readonly bool _isLoopStep;
        private readonly IAssetFileType _assetFileType;
        private readonly ILogger _logger;

        /// <summary>
        /// Click handlers are attached once here. Because the holder is reused across items, they
        /// read the current _mediaItemModel at click time instead of capturing an item.
        /// </summary>
        public MediaItemListViewHolder(Context context, View itemView, int thumbSize,
            IMediaInteractionListener mediaInteractionListener, bool isLoopStep,
            IAssetFileType assetFileType) : base(itemView)
        {
            _context = context;
            _thumbnailSize = thumbSize;
            _mediaInteractionListener = mediaInteractionListener;
            _assetFileType = assetFileType;
            _logger = App.Container.Resolve<ILogger>();
            
            _layoutProcessedItem = itemView.FindViewById<RelativeLayout>(Resource.Id.layoutProcessedItem);
            _layoutUnprocessedItem = itemView.FindViewById<RelativeLayout>(Resource.Id.layoutUnprocessedItem);
            _imageThumbnail = itemView.FindViewById<ImageView>(Resource.Id.imageThumbnail);
            _buttonItemSelection = itemView.FindViewById<Button>(Resource.Id.buttonItemSelection);
            _buttonDeleteResource = itemView.FindViewById<ImageButton>(Resource.Id.buttonDeleteResource);
            _buttonCancelProcessing = itemView.FindViewById<ImageButton>(Resource.Id.buttonCancelProcessing);
            _labelProcessing = itemView.FindViewById<TextView>(Resource.Id.labelProcessing);
            _progressProcessing = itemView.FindViewById<ProgressBar>(Resource.Id.progressProcessing);
            _imageThumbnail.Click += ItemView_Click;
            _buttonItemSelection.Click += ItemView_Click;
            _buttonDeleteResource.Click += ButtonDeleteResource_Click;
            _buttonCancelProcessing.Click += ButtonCancelProcessing_Click;
            _isLoopStep = isLoopStep;
        }

        /// <summary>
        /// SetText and SetLayouts run before the path check, so an item with a blank path still
        /// gets its label and layouts, but the image view keeps whatever drawable it already holds.
        /// </summary>
        public void SetItem(MediaItemModel mediaItemModel)
        {
            _mediaItemModel = mediaItemModel;
            
            _buttonItemSelection.Text = mediaItemModel.Alias;
            SetText();
            SetLayouts();

            if (string.IsNullOrWhiteSpace(_mediaItemModel.Path))
            {
                return;
            }

            // Asset types other than Image and Video fall through and leave the thumbnail
            // unchanged.
            switch (_assetFileType.GetAssetType(_mediaItemModel.Path))
            {
                case AssetType.Image:
                    SetImage(mediaItemModel.Path);
                    break;
                case AssetType.Video:
                    SetVideo(mediaItemModel.Path);
                    break;
            }
        }

        /// <summary>
        /// Clearing the flag and redrawing swaps the row from the spinner layout to the processed
        /// layout.
        /// </summary>
        public void ProcessingCompleted()
        {
            _mediaItemModel.IsProcessing = false;
            SetLayouts();
        }
        
        private void SetText()
        {
            if (_isLoading)
            {
                _labelProcessing.Text = LocalizationStrings.InJob.InJob.Loading;
            }
            else
            {
                _labelProcessing.Text = LocalizationStrings.InJob.InJob.ProcessingVideo;
            }
        }

        /// <summary>
        /// Exactly one of the two layouts is visible, decided by IsProcessing. The cancel button
        /// and spinner take the portion colour on loop steps and the normal media colour otherwise.
        /// </summary>
        private void SetLayouts()
        {
            _layoutProcessedItem.Visibility = _mediaItemModel.IsProcessing ? ViewStates.Gone : ViewStates.Visible;
            _layoutUnprocessedItem.Visibility = _mediaItemModel.IsProcessing ? ViewStates.Visible : ViewStates.Gone;
            _buttonCancelProcessing.Visibility = _isLoading ? ViewStates.Gone : ViewStates.Visible;

            if (_isLoopStep)
            {
                _buttonCancelProcessing.Drawable.ApplyColourFilter(ContextCompat.GetColor(_context, Resource.Color.mediaPortionColour));
                _progressProcessing.IndeterminateDrawable.ApplyColourFilter(ContextCompat.GetColor(_context, Resource.Color.mediaPortionColour));
            }
            else
            {
                _buttonCancelProcessing.Drawable.ApplyColourFilter(ContextCompat.GetColor(_context, Resource.Color.mediaColour));
                _progressProcessing.IndeterminateDrawable.ApplyColourFilter(ContextCompat.GetColor(_context, Resource.Color.mediaColour));
            }
        }

        /// <summary>
        /// The image is decoded at the thumbnail size, cropped to a square thumbnail and given
        /// rounded corners using the dimension resource. The decoded bitmap is recycled only after
        /// the rounded drawable has been built. Any failure along the way is logged, and the
        /// default media icon is shown instead.
        /// </summary>
        private void SetImage(string path)
        {
            try
            {
                var bitmap = BitmapProvider.GetBitmapForImagePath(path, _thumbnailSize, _thumbnailSize);
                var thumbnail = bitmap.GetThumbnail(_thumbnailSize, _thumbnailSize).Bitmap;
                var roundedBitmap = thumbnail.GetRoundedImage(AndroidApplication.Context.Resources.GetDimension(Resource.Dimension.rounded_corner_radius));
                bitmap.Recycle();
                _imageThumbnail.SetImageDrawable(roundedBitmap);
            }
            catch (Exception ex)
            {
                _logger.Error("Unreadable media file - reverting to default file icon", ex);
                var id = Resource.Drawable.media_icon;
                var icon = ItemView.Resources.GetDrawable(id, null);
                _imageThumbnail.SetImageDrawable(icon);
            }
        }

        /// <summary>
        /// Follows the same steps as SetImage, except the source bitmap is a frame taken from the
        /// video at the path.
        /// </summary>
        private void SetVideo(string path)
        {
            try
            {
                var bitmap = BitmapProvider.GetBitmapForVideoPath(path, _thumbnailSize, _thumbnailSize);
                var thumbnail = bitmap.GetThumbnail(_thumbnailSize, _thumbnailSize).Bitmap;
                var roundedBitmap = thumbnail.GetRoundedImage(AndroidApplication.Context.Resources
                    .GetDimension(Resource.Dimension.rounded_corner_radius));
                bitmap.Recycle();
                _imageThumbnail.SetImageDrawable(roundedBitmap);
            }
            catch (Exception ex)
            { 
                _logger.Error("Unreadable media file - reverting to default file icon", ex);
                var id = Resource.Drawable.media_icon;
                var icon = ItemView.Resources.GetDrawable(id, null);
                _imageThumbnail.SetImageDrawable(icon);
            }
        }

        /// <summary>
        /// Setting both flags first makes SetLayouts show the unprocessed layout with the cancel
        /// button hidden. It also makes SetText show the loading label while the listener opens the
        /// file.
        /// </summary>
        private void ItemView_Click(object sender, EventArgs e)
        {
            _mediaItemModel.IsProcessing = true;
            _isLoading = true;
            SetLayouts();
            SetText();

            // OpenFile is skipped for a blank path, but the row still goes through the loading
            // state.
            if (!string.IsNullOrWhiteSpace(_mediaItemModel.Path))
            {
                _mediaInteractionListener.OpenFile(_mediaItemModel.Path);
            }
            
            // The flags are reset without calling SetLayouts or SetText again. The views therefore
            // stay in the loading state until the next SetItem or ProcessingCompleted call.
            _mediaItemModel.IsProcessing = false;
            _isLoading = false;
        }

        /// <summary>
        /// Only the resource id is passed on. Removing the row from the list is left to the
        /// listener.
        /// </summary>
        private void ButtonDeleteResource_Click(object sender, EventArgs e)
        {
            _mediaInteractionListener.DeleteResource(_mediaItemModel.ResourceId);
        }

        /// <summary>
        /// Forwards the current item's resource id. The layout is not changed here; the row
        /// switches back to the processed layout only when ProcessingCompleted is called.
        /// </summary>
        private void ButtonCancelProcessing_Click(object sender, EventArgs e)
        {
            _mediaInteractionListener.CancelProcessing(_mediaItemModel.ResourceId);
        }
    }
}
