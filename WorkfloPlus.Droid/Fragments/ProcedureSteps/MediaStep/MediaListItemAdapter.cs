/*
 * Supplies a RecyclerView with rows for a list of MediaItemModel entries. SetItems swaps in the
 * list and refreshes every row. OnCreateViewHolder inflates a row and gives its holder the shared
 * listener, loop flag, IAssetFileType and thumbnail size. OnBindViewHolder passes the model at
 * each position to that holder's SetItem.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using WorkfloPlus.Core.ViewModels.Support;
using WorkfloPlus.Core.ViewUtilities;
using WorkfloPlus.Droid.Fragments.ProcedureSteps.MediaStep;

namespace WorkfloPlus.Droid.Fragments.ProcedureSteps.MediaStep
{
    public class MediaListItemAdapter : RecyclerView.Adapter
    {
        private readonly Context _context;
        private readonly IMediaInteractionListener  _mediaInteractionListener;
        private readonly bool _isLoopStep;
        private readonly IAssetFileType _assetFileType;

        private const int ThumbDensityIndipendentPixels = 60;

        /// <summary>
        /// A null list counts as empty, so the list shows no rows until SetItems provides one.
        /// </summary>
        public override int ItemCount => MediaItemModels?.Count ?? 0;

        public IList<MediaItemModel> MediaItemModels { get; set; }
        public int ThumbnailSize { get; }

        public MediaListItemAdapter(Context context, IMediaInteractionListener mediaInteractionListener, bool isLoopStep, IAssetFileType assetFileType)
        {
            _context = context;
            _mediaInteractionListener = mediaInteractionListener;
            _isLoopStep = isLoopStep;
            _assetFileType = assetFileType;
            // Converts 60 density-independent pixels to physical pixels and truncates the result;
            // for example, a density of 2.625 gives 157.5 and so 157, and a density of 2.0 gives
            // 120.
            ThumbnailSize = (int)(ThumbDensityIndipendentPixels * _context.Resources.DisplayMetrics.Density);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var mediaItemViewHolder = holder as MediaItemListViewHolder;
            // Binding is skipped when no list has been set or when the holder is of another type.
            if (MediaItemModels != null)
            {
                if (mediaItemViewHolder != null)
                {
                    mediaItemViewHolder.SetItem(MediaItemModels[position]);
                }
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            View itemView = LayoutInflater.From(_context).Inflate(Resource.Layout.media_item_layout, parent, false);
            return new MediaItemListViewHolder(_context, itemView, ThumbnailSize, _mediaInteractionListener, _isLoopStep, _assetFileType);
        }

        public void SetItems(IList<MediaItemModel> mediaItemModels)
        {
            MediaItemModels = mediaItemModels;
            // Every row is redrawn, because the whole list may have been replaced.
            NotifyDataSetChanged();
        }
    }
}
