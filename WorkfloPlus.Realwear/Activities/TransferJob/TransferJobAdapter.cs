/*
 * Binds the current page of users to list rows. It creates a TransferJobItemViewHolder for each
 * row, and each holder reports clicks to the listener given at construction. The activity replaces
 * the whole user list through SetUsers whenever the page changes.
 */
using System.Collections.Generic;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using WorkfloPlus.Core.WebApi.Workflows.DataContracts;

namespace WorkfloPlus.Realwear.Activities.TransferJob
{
    public class TransferJobAdapter : RecyclerView.Adapter
    {
        private readonly ITransferJobItemClickListener _transferJobItemClickListener;
        private IList<User> _users = new List<User>();

        public override int ItemCount => _users.Count;

        public TransferJobAdapter(ITransferJobItemClickListener transferJobItemClickListener)
        {
            _transferJobItemClickListener = transferJobItemClickListener;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            if (holder is TransferJobItemViewHolder viewHolder)
            {
                // The position is relative to the page slice passed to SetUsers, so it is also the
                // row's index for its icon and spoken number.
                viewHolder.SetupData(position, _users[position]);
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            return new TransferJobItemViewHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.transfer_job_list_item, parent, false), _transferJobItemClickListener);
        }

        public void SetUsers(IList<User> users)
        {
            // Null becomes an empty list, so ItemCount never dereferences null. Every visible row
            // is rebound afterwards.
            _users = users ?? new List<User>();
            NotifyDataSetChanged();
        }
    }
}
