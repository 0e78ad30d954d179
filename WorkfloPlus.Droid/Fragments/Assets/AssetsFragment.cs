/*
 * Hosts an asset grid that stays hidden until Update supplies at least one asset, then sets the
 * grid's column count and forwards the folder and names to the adapter.
 */
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using Android.OS;
using Android.Views;
using WorkfloPlus.Core.ViewUtilities;

namespace WorkfloPlus.Droid.Fragments.Assets
{
    public class AssetsFragment : Fragment
    {
        private const int MaxCount = 3;

        private View _view;
        private RecyclerView _recyclerView;
        private AssetsAdapter _assetsAdapter;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The activity is passed as the alert and click handlers with 'as', so these are null
            // if the activity does not implement those interfaces.
            _assetsAdapter = new AssetsAdapter(Activity, Activity as IAssetAlert, Activity as IAssetClicked);
            _view = inflater.Inflate(Resource.Layout.fragment_assets, container, false);
            var gridLayoutManager = new GridLayoutManager(Context, 1);
            _recyclerView = _view.FindViewById<RecyclerView>(Resource.Id.recyclerAssets);
            _recyclerView.SetLayoutManager(gridLayoutManager);
            _recyclerView.SetAdapter(_assetsAdapter);
            // Starts hidden. Update needs _view and _recyclerView, so it must come after
            // OnCreateView.
            _view.Visibility = ViewStates.Gone;
            return _view;
        }

        public void Update(string folderPath, string[] assets)
        {
            _view.Visibility = assets.Length > 0 ? ViewStates.Visible : ViewStates.Gone;
            // Columns follow the asset count up to MaxCount: 2 assets give 2 columns, 5 give 3,
            // and 0 gives 3 while the view is hidden.
            var spanCount = assets.Length > 0 && assets.Length < MaxCount ? assets.Length : MaxCount;
            var layoutManager = (GridLayoutManager)_recyclerView.GetLayoutManager();
            layoutManager.SpanCount = spanCount;
            _assetsAdapter.Update(folderPath, assets);
        }
    }
}
