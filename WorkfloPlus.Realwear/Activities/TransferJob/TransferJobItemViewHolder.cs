/*
 * Shows one user row: a button with the username and a numbered icon, and both pass the row's user
 * to the click listener. SetupData must run before a click, because both handlers read the user it
 * stores. A holder may be rebound to another user, and clicks then report the newest one.
 */
using System;
using System.Collections.Generic;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using WorkfloPlus.Core.LocalizationStrings.Generic;
using WorkfloPlus.Core.WebApi.Workflows.DataContracts;

namespace WorkfloPlus.Realwear.Activities.TransferJob
{
    public class TransferJobItemViewHolder : RecyclerView.ViewHolder
    {
        private const string ImageClickDescription = "hf_use_description|{0}";
        private User _user;

        /// <summary>
        /// Maps a page-relative row index to its icon. Only keys 0 to 5 exist, so an index outside
        /// that range throws KeyNotFoundException in SetupData.
        /// </summary>
        private readonly IDictionary<int, int> _imageIndexMap = new Dictionary<int, int>
        {
            {0, Resource.Drawable.icon_img_one}, {1, Resource.Drawable.icon_img_two},
            {2, Resource.Drawable.icon_img_three}, {3, Resource.Drawable.icon_img_four},
            {4, Resource.Drawable.icon_img_five}, {5, Resource.Drawable.icon_img_six}
        };

        private readonly ITransferJobItemClickListener _transferJobItemClickListener;
        private readonly Button _buttonUser;
        private readonly ImageButton _imageIndex;

        public TransferJobItemViewHolder(View itemView, ITransferJobItemClickListener transferJobItemClickListener) : base(itemView)
        {
            _transferJobItemClickListener = transferJobItemClickListener;
            _buttonUser = itemView.FindViewById<Button>(Resource.Id.button_user);
            _imageIndex = itemView.FindViewById<ImageButton>(Resource.Id.image_index);

            _buttonUser.Click += ButtonUser_Click;
            _imageIndex.Click += ImageIndex_Click;
        }

        /// <summary>
        /// Detaches the click handlers when the holder is finalized.
        /// </summary>
        ~TransferJobItemViewHolder()
        {
            _buttonUser.Click -= ButtonUser_Click;
            _imageIndex.Click -= ImageIndex_Click;
        }

        public void SetupData(int index, User user)
        {
            _user = user;
            _buttonUser.Text = _user.Username;
            // Displayed numbers are 1-based: index 0 becomes item 1.
            var selectItem = string.Format(GenericStrings.RealwearSelectItem, index + 1);

            // The localized select text is inserted into ImageClickDescription, and the result
            // becomes the button's content description.
            _buttonUser.ContentDescription = string.Format(ImageClickDescription, selectItem);

            _imageIndex.SetImageResource(_imageIndexMap[index]);
        }

        /// <summary>
        /// The button and the icon report the same user, so tapping either one selects the row.
        /// </summary>
        private void ButtonUser_Click(object sender, EventArgs e)
        {
            _transferJobItemClickListener.ItemClicked(_user);
        }

        private void ImageIndex_Click(object sender, EventArgs e)
        {
            _transferJobItemClickListener.ItemClicked(_user);
        }
    }
}
