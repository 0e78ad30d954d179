/*
 * Feeds a RecyclerView a flat list that interleaves letter headings with users. SetUsers rebuilds
 * that list from the user sequence, inserting a heading item whenever the first character changes,
 * then swaps the list in and notifies the view. GetItemViewType maps each item to a view type, and
 * OnCreateViewHolder inflates the matching layout. OnBindViewHolder then casts the item at the
 * position to the type its holder expects, and user rows get the click listener passed in at
 * construction.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Android.Views;
using WorkfloPlus.Core.WebApi.Workflows.DataContracts;
using AndroidX.RecyclerView.Widget;

namespace WorkfloPlus.Droid.Activities.TransferJob
{
    public class TransferJobAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// View type codes returned by GetItemViewType and switched on in OnCreateViewHolder; any
        /// item that is not a header counts as a user.
        /// </summary>
        private const int ItemViewTypeGroupHeader = 0;
        private const int ItemViewTypeUser = 1;
        
        private IList<ITransferJobItem> _transferJobItems = new List<ITransferJobItem>();
        private readonly ITransferJobItemClickListener _transferJobItemClickListener;
        
        public override int ItemCount => _transferJobItems.Count;

        public TransferJobAdapter(ITransferJobItemClickListener transferJobItemClickListener)
        {
            _transferJobItemClickListener = transferJobItemClickListener;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // The holder type decides the cast, which relies on GetItemViewType having picked the
            // holder from this same item.
            if (holder is TransferJobGroupHeaderViewHolder groupHeaderViewHolder)
            {
                groupHeaderViewHolder.SetGroupHeader((TransferJobGroupHeaderItem)_transferJobItems[position]);
            }
            else if (holder is TransferJobUserViewHolder userViewHolder)
            {
                userViewHolder.SetUser((TransferJobUserItem)_transferJobItems[position]);
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            RecyclerView.ViewHolder viewHolder = null;

            if (viewType == ItemViewTypeGroupHeader)
            {
                viewHolder = new TransferJobGroupHeaderViewHolder(LayoutInflater.From(parent.Context)
                    .Inflate(WorkfloPlus.Droid.Resource.Layout.transfer_job_group_header_item, parent, false));
            }
            else
            {
                viewHolder = new TransferJobUserViewHolder(LayoutInflater.From(parent.Context)
                    .Inflate(WorkfloPlus.Droid.Resource.Layout.transfer_job_user_item, parent, false),
                    _transferJobItemClickListener);
            }

            return viewHolder;
        }

        public override int GetItemViewType(int position)
        {
            ITransferJobItem transferJobItem = _transferJobItems[position];
            
            if (transferJobItem is TransferJobGroupHeaderItem)
            {
                return ItemViewTypeGroupHeader;
            }

            return ItemViewTypeUser;
        }

        public void SetUsers(IList<User> users)
        {
            IList<ITransferJobItem> transferJobItems = new List<ITransferJobItem>();
            
            if (users != null)
            {
                // Each heading is compared only with the one just before it, so users must arrive
                // sorted by username for each letter to appear once; Adam, Bob, Amy gives the
                // headings A, B, A.
                string lastGroupHeader = null;

                foreach (User user in users)
                {
                    string potentialHeaderText = user.Username.Substring(0, 1);

                    // Any leading digit collapses to "#", so the usernames 1abc and 9xyz share one
                    // heading.
                    if (Regex.IsMatch(potentialHeaderText, @"[0-9]"))
                    {
                        potentialHeaderText = "#";
                    }

                    // The comparison ignores case, so alice after Adam joins the A group, and the
                    // heading keeps the case of the group's first user.
                    if (!potentialHeaderText.Equals(lastGroupHeader, System.StringComparison.CurrentCultureIgnoreCase))
                    {
                        lastGroupHeader = potentialHeaderText;

                        transferJobItems.Add(new TransferJobGroupHeaderItem
                        {
                            GroupHeaderText = potentialHeaderText
                        });
                    }

                    transferJobItems.Add(new TransferJobUserItem
                    {
                        User = user
                    });
                }   
            }

            // Replacing the whole list and then calling NotifyDataSetChanged redraws every row; a
            // null users argument clears the list.
            _transferJobItems = transferJobItems;

            NotifyDataSetChanged();
        }
    }
}
