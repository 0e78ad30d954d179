/*
 * Holds the label of one heading row, looked up once when the holder is created, and writes an
 * item's heading text into it each time the adapter binds.
 */
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;

namespace WorkfloPlus.Droid.Activities.TransferJob
{
    public class TransferJobGroupHeaderViewHolder : RecyclerView.ViewHolder
    {
        private readonly TextView _labelGroupHeaderText;

        public TransferJobGroupHeaderViewHolder(View itemView) : base(itemView)
        {
            _labelGroupHeaderText = itemView.FindViewById<TextView>(Resource.Id.label_group_header_text);
        }

        public void SetGroupHeader(TransferJobGroupHeaderItem groupHeader)
        {
            _labelGroupHeaderText.Text = groupHeader.GroupHeaderText;
        }
    }
}
