using System.Collections.Generic;
using System.Linq;
using Android.Content;

namespace WorkfloPlus.Realwear.Activities.Navigation
{
    /// <summary>
    /// Builds and reads the intent of the asset list: a step's attached files and the workflow
    /// folder that holds them.
    /// </summary>
    public static class AssetListNavigation
    {
        private const string ExtraAssets = "Assets";
        private const string ExtraWorkflowFolderPath = "WorkflowFolderPath";
        private const string ExtraAssetToOpen = "AssetToOpen";

        public static Intent CreateNavigationIntent(Context packageContext, IList<string> assets, string workflowFolderPath)
        {
            var intent = new Intent(packageContext, typeof(AssetListActivity));
            intent.PutExtra(ExtraAssets, assets?.ToArray() ?? new string[0]);
            intent.PutExtra(ExtraWorkflowFolderPath, workflowFolderPath);
            return intent;
        }

        public static void ExtractParametersFromNavigationIntent(Intent intent, out IList<string> assets, out string workflowFolderPath)
        {
            assets = intent.GetStringArrayExtra(ExtraAssets) ?? new string[0];
            workflowFolderPath = intent.GetStringExtra(ExtraWorkflowFolderPath);
        }

        /// <summary>
        /// The list's intent that also opens the asset at this index.
        /// </summary>
        public static Intent WithAssetToOpen(Intent intent, int index)
        {
            return new Intent(intent).PutExtra(ExtraAssetToOpen, index);
        }

        /// <summary>
        /// -1 when the list opens without showing an asset.
        /// </summary>
        public static int GetAssetToOpen(Intent intent)
        {
            return intent.GetIntExtra(ExtraAssetToOpen, -1);
        }
    }
}
