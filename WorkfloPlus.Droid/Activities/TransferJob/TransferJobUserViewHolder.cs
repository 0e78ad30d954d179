/*
 * Shows one user's username and reports taps to the shared click listener. The click handler is
 * attached once in the constructor, while SetUser replaces the remembered user on every bind, so a
 * recycled row reports whichever user it was last bound to.
 */
using System;
using Android.Views;
using Android.Widget;
using WorkfloPlus.Core.WebApi.Workflows.DataContracts;
using AndroidX.RecyclerView.Widget;

namespace WorkfloPlus.Droid.Activities.TransferJob
{
    public class TransferJobUserViewHolder : RecyclerView.ViewHolder
    {
        private User _user;
        private readonly ITransferJobItemClickListener _transferJobItemClickListener;
        private readonly TextView _labelUsername;

        public TransferJobUserViewHolder(View itemView, ITransferJobItemClickListener transferJobItemClickListener) : base(itemView)
        {
            _transferJobItemClickListener = transferJobItemClickListener;

            _labelUsername = itemView.FindViewById<TextView>(Resource.Id.label_username);
            itemView.Click += ItemView_Click;
        }

        public void SetUser(TransferJobUserItem transferJobUserItem)
        {
            _user = transferJobUserItem.User;
            _labelUsername.Text = _user.Username;
        }

        private void ItemView_Click(object sender, EventArgs e)
        {
            // Passes the user from the most recent SetUser; before any bind this is null.
            _transferJobItemClickListener.UserSelected(_user);
        }
    }
}
