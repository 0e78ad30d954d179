using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using WorkfloPlus.Realwear.Activities.Navigation;
using WorkfloPlus.Realwear.Extensions;

namespace WorkfloPlus.Realwear.Activities.InJob
{
    /// <summary>
    /// The in-job screen's bar of the current step's attached files: one button per file, named as
    /// its voice command ("View Image 1", "Play Audio 2" ...), which opens the step's asset list
    /// showing that file. Hidden while the step has none.
    /// </summary>
    public class AssetBarControl : LinearLayout
    {
        public AssetBarControl(Context context) : base(context)
        {
            Orientation = Orientation.Horizontal;
        }

        public AssetBarControl(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Orientation = Orientation.Horizontal;
        }

        /// <summary>
        /// assetListIntent opens the asset list of these assets (in folderPath, the workflow folder).
        /// </summary>
        public void SetAssets(IList<string> assets, Intent assetListIntent, Activity activity, string folderPath)
        {
            RemoveAllViews();
            var commands = new List<string>();
            commands.AddAssetHelpCommands(assets ?? new string[0]);
            for (var i = 0; i < commands.Count; i++)
            {
                var index = i;
                var button = new Button(Context) { Text = commands[i] };
                button.Click += (s, e) =>
                {
                    activity.OnUserInteraction();
                    activity.StartActivity(AssetListNavigation.WithAssetToOpen(assetListIntent, index));
                };
                AddView(button);
            }

            Visibility = commands.Count > 0 ? ViewStates.Visible : ViewStates.Gone;
        }
    }
}
