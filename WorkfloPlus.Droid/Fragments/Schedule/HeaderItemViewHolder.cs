/*
 * Binds a section title to a label that is looked up once, when the RecyclerView header row is
 * created.
 */
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;

namespace WorkfloPlus.Droid.Fragments.Schedule
{
    /// <summary>
    /// Section header row showing a single title.
    /// </summary>
    public class HeaderItemViewHolder : RecyclerView.ViewHolder
    {
        readonly TextView _headerLabel;

        public HeaderItemViewHolder(View itemView) : base(itemView)
        {
            // Cached here so each Setup call on a recycled row only assigns text.
            _headerLabel = itemView.FindViewById<TextView>(Resource.Id.label_name);
        }

        public void Setup(string title)
        {
            _headerLabel.Text = title;
        }
    }
}
