/*
 * Sync status row whose icon and labels switch colour and animation with the isSyncing flag passed
 * to Setup. The title is fixed at construction, while Setup sets the message and colours on every
 * bind.
 */
using Android.Graphics;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using WorkfloPlus.Core.LocalizationStrings.Generic;

namespace WorkfloPlus.Droid.Fragments.Schedule
{
    public class SyncingItemViewHolder : RecyclerView.ViewHolder
    {
        readonly ImageView _imageview_sync_icon;
        readonly TextView _labelSyncTitle;
        readonly TextView _labelSyncText;
        /// <summary>
        /// Records whether the rotation was started, so repeated Setup calls with the same flag
        /// neither restart the rotation nor clear it again.
        /// </summary>
        bool isAnimating;
        readonly Animation _animationSyncingIcon;

        public SyncingItemViewHolder (View itemView) : base (itemView)
        {
            _imageview_sync_icon = itemView.FindViewById<ImageView>(Resource.Id.syncing_icon);
            _labelSyncTitle = itemView.FindViewById<TextView>(Resource.Id.label_sync_title);
            _labelSyncText = itemView.FindViewById<TextView>(Resource.Id.label_sync_text);

            _animationSyncingIcon = AnimationUtils.LoadAnimation(itemView.Context, Resource.Animation.syncing_icon_rotation);
            _labelSyncTitle.Text = GenericStrings.Sync;
        }

        public void Setup(string syncText, bool isSyncing)
        {
            // Syncing rows use the normalLink colour for the icon and both labels; otherwise all
            // three use the platform's holo orange light colour.
            var colorNormalLink = base.ItemView.Context.Resources.GetColor(Resource.Color.normalLink);
            var colorSecondaryText = base.ItemView.Context.Resources.GetColor(Android.Resource.Color.HoloOrangeLight);
            _imageview_sync_icon.SetColorFilter(isSyncing ? colorNormalLink : colorSecondaryText);
            _labelSyncTitle.SetTextColor(isSyncing ? colorNormalLink : colorSecondaryText);
            _labelSyncText.SetTextColor(isSyncing ? colorNormalLink : colorSecondaryText);
            _labelSyncText.Text = syncText;

            if (isSyncing)
            {
                // Starting again while already spinning would reset the rotation, so it starts
                // only when the state changes from not syncing.
                if (!isAnimating) {
                    _imageview_sync_icon.StartAnimation(_animationSyncingIcon);
                }
                isAnimating = true;
            } else
            {
                if (isAnimating) 
                {
                    _imageview_sync_icon.ClearAnimation();
                }
                isAnimating = false;
            }
        }
    }
}
