/*
 * Feeds asset file names to a RecyclerView, creating an AssetBasicViewHolder for each cell. It
 * shares the folder path and the pixel thumbnail size with those holders through public
 * properties. Update replaces the data, recomputes the size and refreshes the whole list.
 */
using AndroidX.RecyclerView.Widget;
using Android.Content;
using Android.Views;
using WorkfloPlus.Core.ViewUtilities;
using Autofac;
using WorkfloPlus.Core;
using Cyriro.Mobile.Components.FileViewer;

namespace WorkfloPlus.Droid.Fragments.Assets
{
    public class AssetsAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// Base cell size in density-independent pixels, enlarged when there are few assets.
        /// </summary>
        private const int AssetDensityPixels = 150;

        private string[] _assets;

        private readonly Context _context;
        private readonly IAssetAlert _assetAlert;
        private readonly IFileViewerComponent _fileViewerComponent;
        private readonly IAssetFileType _assetFileType;
        private readonly IAssetClicked _assetClicked;

        /// <summary>
        /// Zero until Update is first called.
        /// </summary>
        public override int ItemCount => _assets?.Length ?? 0;

        public string AssetFolderPath { get; private set; }

        public int AssetSize { get; private set; }

        public AssetsAdapter(Context context, IAssetAlert assetAlert, IAssetClicked assetClicked)
        {
            _context = context;
            _assetAlert = assetAlert;
            _fileViewerComponent = App.Container.Resolve<IFileViewerComponent>();
            _assetFileType = App.Container.Resolve<IAssetFileType>();
            _assetClicked = assetClicked;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            if (holder is AssetBasicViewHolder assetViewHolder)
            {
                assetViewHolder.UpdateAsset(_assets[position]);
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var view = LayoutInflater.FromContext(_context).Inflate(Resource.Layout.page_asset_alert_item, parent, false);
            return new AssetBasicViewHolder(this, view, _context, _fileViewerComponent, _assetFileType, _assetAlert, _assetClicked);
        }

        public void Update(string folderPath, string[] assets)
        {
            AssetFolderPath = folderPath;
            // assets must not be null, because its Length is read below.
            _assets = assets;
            var assetDensity = AssetDensityPixels;

            // Fewer assets get bigger cells: one asset gives 150×4 = 600 dp, two give 300 dp, and
            // none or three or more stay at 150 dp. On a display with density 2.0, a single asset
            // makes AssetSize 1200 pixels.
            switch (assets.Length)
            {
                case 1:
                    assetDensity *= 4;
                    break;
                case 2:
                    assetDensity *= 2;
                    break;
            }

            AssetSize = (int)(assetDensity * _context.Resources.DisplayMetrics.Density);
            NotifyDataSetChanged();
        }
    }
}
