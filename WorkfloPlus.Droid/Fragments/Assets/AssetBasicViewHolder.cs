/*
 * Binds one asset file name to a grid cell. UpdateAsset shows a scaled thumbnail or a type icon
 * and wires the tap handler, and the tap handler opens the file or a URL read from it, or shows an
 * alert. The folder path and thumbnail size come from the owning adapter, so the adapter's Update
 * must have run before binding.
 */
using System;
using System.IO;
using System.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using AndroidX.RecyclerView.Widget;
using Android.Views;
using Android.Widget;
using Autofac;
using WorkfloPlus.Core;
using WorkfloPlus.Core.ViewUtilities;
using Cyriro.Mobile.Components.FileViewer;
using Cyriro.Mobile.Application.Support.Logging;
using Presentation.Droid.Bitmap;
using Cyriro.Mobile.Application.Support.Extensions.Droid;

namespace WorkfloPlus.Droid.Fragments.Assets
{
    public class AssetBasicViewHolder : RecyclerView.ViewHolder
    {
        /// <summary>
        /// Asset file name relative to the adapter's folder. It is set on each bind and read again
        /// when the button is tapped.
        /// </summary>
        private string _asset;

        private readonly AssetsAdapter _assetAdapter;
        private readonly Context _context;
        private readonly ImageButton _buttonAsset;
        private readonly TextView _textAsset;
        private readonly IFileViewerComponent _fileViewerComponent;
        private readonly IAssetFileType _assetFileType;
        private readonly IAssetAlert _assetAlert;
        private readonly ILogger _logger;
        private readonly IAssetClicked _assetClicked;

        public AssetBasicViewHolder(AssetsAdapter assetAdapter, View itemView, Context context, IFileViewerComponent fileViewerComponent, IAssetFileType assetFileType, IAssetAlert assetAlert, IAssetClicked assetClicked) : base(itemView)
        {
            _assetAdapter = assetAdapter;
            _context = context;
            _fileViewerComponent = fileViewerComponent;
            _assetFileType = assetFileType;
            _assetAlert = assetAlert;
            _logger = App.Container.Resolve<ILogger>();
            _assetClicked = assetClicked;
            _buttonAsset = itemView.FindViewById<ImageButton>(Resource.Id.buttonAsset);
            _textAsset = itemView.FindViewById<TextView>(Resource.Id.textAsset);
        }

        public void UpdateAsset(string asset)
        {
            // Removing the handler before adding it keeps one click subscription when RecyclerView
            // rebinds this holder to another asset. Without this, each rebind would add another
            // handler and a single tap would act several times.
            _buttonAsset.Click -= ItemView_Click;

            _asset = asset;
            var assetType = _assetFileType.GetAssetType(_asset);

            var assetFilePath = Path.Combine(_assetAdapter.AssetFolderPath, asset);

            Drawable drawable = null;
            // Icon resource used when no thumbnail is made; each non-image case and a failed image
            // read set it.
            var resId = -1;

            switch (assetType)
            {
                case AssetType.Image:
                    try
                    {
                        // Decodes at AssetSize in both dimensions, then recycles the source bitmap
                        // right after the thumbnail is made to free its memory.
                        var bitmap = BitmapProvider.GetBitmapForImagePath(assetFilePath, _assetAdapter.AssetSize, _assetAdapter.AssetSize);
                        drawable = bitmap.GetThumbnail(_assetAdapter.AssetSize, _assetAdapter.AssetSize);
                        bitmap.Recycle();
                    }
                    catch (Exception e)
                    {
                        // Any decode failure falls back to the generic file icon instead of
                        // leaving the cell empty.
                        _logger.Error("Unreadable asset file - reverting to default file icon", e);
                        resId = Resource.Drawable.ui_icon_file_large;
                    }
                    break;
                case AssetType.Video:
                    resId = Resource.Drawable.ui_icon_video_large;
                    break;
                case AssetType.Docs:
                    resId = Resource.Drawable.ui_icon_doc_large;
                    break;
                case AssetType.Url:
                    resId = Resource.Drawable.ui_icon_web_large;
                    break;
                default:
                    resId = Resource.Drawable.ui_icon_file_large;
                    break;
            }

            // Icons are drawn unscaled and centred in the button, while a real thumbnail may
            // resize the view and fit its bounds.
            if (drawable == null)
            {
                drawable = ItemView.Resources.GetDrawable(resId, null);
                _buttonAsset.SetAdjustViewBounds(false);
                _buttonAsset.SetScaleType(ImageView.ScaleType.CenterInside);
            }
            else
            {
                _buttonAsset.SetAdjustViewBounds(true);
                _buttonAsset.SetScaleType(ImageView.ScaleType.FitCenter);
            }

            _textAsset.Text = _asset;
            _buttonAsset.SetImageDrawable(drawable);
            _buttonAsset.Click += ItemView_Click;
        }

        private void ItemView_Click(object sender, EventArgs e)
        {
            // Path and type are recomputed from _asset at tap time, so they match the holder's
            // latest binding.
            var filePath = Path.Combine(_assetAdapter.AssetFolderPath, _asset);
            var assetType = _assetFileType.GetAssetType(_asset);
            // The click listener is told before any file checks, so it is notified even when an
            // alert follows.
            _assetClicked.AssetClicked();

            if (File.Exists(filePath))
            {
                if (assetType == AssetType.Url)
                {
                    try
                    {
                        // The second line of the file is taken and every 'URL=' removed from it,
                        // so a second line of 'URL=abc' gives 'abc'. A file with fewer than two
                        // lines makes First throw, and the catch below turns that into the invalid
                        // URL alert.
                        var url = File.ReadLines(filePath).Skip(1).Take(1).First().Replace("URL=", "");
                        // Only the lower-cased copy is checked against the pattern; the original
                        // casing is what gets opened.
                        var isValidUrl = Patterns.WebUrl.Matcher(url.ToLower()).Matches();
                        if (isValidUrl)
                        {
                            _fileViewerComponent.OpenUrl(url);
                        }
                        else
                        {
                            _assetAlert.InvalidUrlAlert();
                        }
                    }
                    catch
                    {
                        _assetAlert.InvalidUrlAlert();
                    }
                }
                else
                {
                    // Non-URL files open only if some viewer can handle the path; otherwise the
                    // user is told no app was found.
                    if (_fileViewerComponent.CanOpen(filePath))
                    {
                        _fileViewerComponent.Open(filePath);
                    }
                    else
                    {
                        _assetAlert.NoActivityFoundAlert();
                    }
                }
            }
            else
            {
                _assetAlert.NoAssetFoundAlert();
            }
        }
    }
}
