/*
 * Shows the file names of a step's assets as a paged headset list and hands picks to
 * AssetListViewModel by index. OnCreate reads the asset paths and workflow folder from the intent,
 * fills the view model and the list, and then may open one requested asset straight away. When
 * opening fails, the view model reports an alert id, and ShowAlert maps it to a localized dialog.
 */
using System.IO;
using Android.App;
using Android.OS;
using Presentation.Droid.Alerts;
using WorkfloPlus.Core.LocalizationStrings.Generic;
using InJobStrings = WorkfloPlus.Core.LocalizationStrings.InJob.InJob;
using WorkfloPlus.Core.ViewModels;
using WorkfloPlus.Core.ViewModels.Support;
using WorkfloPlus.Realwear.Activities.Navigation;

namespace WorkfloPlus.Realwear.Activities
{
    /// <summary>
    /// The files attached to a step; a picked one opens in the app that shows it. Opened from the
    /// asset bar with an asset to show, it opens that one at once.
    /// </summary>
    [Activity(Theme = "@style/AppTheme")]
    public class AssetListActivity : BaseListActivity<AssetListViewModel>, IAlert, IHostCapability
    {
        protected override int ItemCount => ViewModel.Assets.Count;

        /// <summary>
        /// Only the file name is shown; the same index still addresses the full path in
        /// ViewModel.Assets.
        /// </summary>
        protected override string GetItemText(int index) => Path.GetFileName(ViewModel.Assets[index]);

        protected override void OnItemSelected(int index) => ViewModel.OpenAsset(index);

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            ViewModel.RegisterHostCapability(this);
            ViewModel.TrackViewStartEvent();
            AssetListNavigation.ExtractParametersFromNavigationIntent(Intent, out var assets, out var workflowFolderPath);
            ViewModel.Initialize(assets, workflowFolderPath);
            SetTitle(InJobStrings.Assets);
            RefreshList();

            // A negative value means no asset was requested. Otherwise it is an index into the
            // same Assets list and is opened as if the user had picked it.
            var assetToOpen = AssetListNavigation.GetAssetToOpen(Intent);
            if (assetToOpen >= 0)
            {
                ViewModel.OpenAsset(assetToOpen);
            }
        }

        public void ShowAlert(int id)
        {
            // No dialog is shown once the activity is finishing, and ids not listed below show
            // nothing.
            if (IsFinishing)
            {
                return;
            }

            switch (id)
            {
                case AssetListViewModel.NoApplicationAlertId:
                    AlertFactory.GetAlert(this, GenericStrings.UnableToOpenFile, GenericStrings.NoAssociatedAppInstalled, GenericStrings.Ok).Show();
                    break;
                case AssetListViewModel.InvalidUrlAlertId:
                    AlertFactory.GetAlert(this, GenericStrings.UnableToOpenFile, InJobStrings.ResourceUnavailable, GenericStrings.Ok).Show();
                    break;
                case AssetListViewModel.AssetNotFoundAlertId:
                    AlertFactory.GetAlert(this, InJobStrings.ErrorFindingItemTitle, InJobStrings.ErrorFindingItemMessage, GenericStrings.Ok).Show();
                    break;
            }
        }
    }
}
