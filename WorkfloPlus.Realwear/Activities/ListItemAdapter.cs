/*
 * Binds one page of a headset list into a RecyclerView. The owner builds Row objects and hands
 * them over with SetRows, which replaces the rows and redraws them all. Each view holder remembers
 * the Index of the row it last bound, so a tap on either the icon or the text button reports that
 * list-wide index through the constructor's callback. The number icon and the spoken command use
 * the position within the page instead.
 */
using System;
using System.Collections.Generic;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using WorkfloPlus.Core.LocalizationStrings.Generic;

namespace WorkfloPlus.Realwear.Activities
{
    /// <summary>
    /// The rows of one page of a headset list: a number icon and a button per row (both say
    /// "Select Item N", N from 1 on the page), an optional detail line and a tick for picked rows.
    /// </summary>
    public class ListItemAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// Bind indexes this array by page position, so a page must hold at most six rows.
        /// </summary>
        private static readonly int[] IndexImages =
        {
            Resource.Drawable.icon_img_one, Resource.Drawable.icon_img_two, Resource.Drawable.icon_img_three,
            Resource.Drawable.icon_img_four, Resource.Drawable.icon_img_five, Resource.Drawable.icon_img_six
        };

        private readonly Action<int> _rowClicked;
        /// <summary>
        /// Starts empty so ItemCount is zero before the first SetRows.
        /// </summary>
        private IList<Row> _rows = new List<Row>();

        public ListItemAdapter(Action<int> rowClicked)
        {
            _rowClicked = rowClicked;
        }

        public override int ItemCount => _rows.Count;

        public void SetRows(IList<Row> rows)
        {
            // The list is kept by reference, not copied.
            _rows = rows;
            // Rebinds every visible row.
            NotifyDataSetChanged();
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // attachToRoot is false because RecyclerView adds the row view itself.
            return new RowViewHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.list_item, parent, false), this);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            ((RowViewHolder)holder).Bind(position, _rows[position]);
        }

        /// <summary>
        /// Index is the row's position in the whole list.
        /// </summary>
        public class Row
        {
            public Row(int index, string text, string detail, bool selected)
            {
                Index = index;
                Text = text;
                Detail = detail;
                Selected = selected;
            }

            public int Index { get; }
            public string Text { get; }
            public string Detail { get; }
            public bool Selected { get; }
        }

        private class RowViewHolder : RecyclerView.ViewHolder
        {
            private readonly ImageButton _imageIndex;
            private readonly Button _buttonItem;
            private readonly TextView _labelDetail;
            private readonly ImageView _imageSelected;
            /// <summary>
            /// Set in Bind and read by the click handlers. Holders are reused, so the handlers are
            /// wired once in the constructor and always report the row last bound.
            /// </summary>
            private int _index;

            public RowViewHolder(View itemView, ListItemAdapter adapter) : base(itemView)
            {
                _imageIndex = itemView.FindViewById<ImageButton>(Resource.Id.image_index);
                _buttonItem = itemView.FindViewById<Button>(Resource.Id.button_item);
                _labelDetail = itemView.FindViewById<TextView>(Resource.Id.label_item_detail);
                _imageSelected = itemView.FindViewById<ImageView>(Resource.Id.image_item_selected);
                // Reports the list-wide index, not the page position. If the owner numbers rows
                // across pages of six, the first row of page two shows icon one and is spoken as
                // item 1, but reports index 6.
                _imageIndex.Click += (s, e) => adapter._rowClicked(_index);
                _buttonItem.Click += (s, e) => adapter._rowClicked(_index);
            }

            public void Bind(int position, Row row)
            {
                _index = row.Index;
                _buttonItem.Text = row.Text;
                // RealWear speaks a view's "hf_use_description|..." content description as its command.
                _buttonItem.ContentDescription = "hf_use_description|" + string.Format(GenericStrings.RealwearSelectItem, position + 1);
                // The same page position picks the icon, so the icon matches the spoken number:
                // position 0 gives icon one and Select Item 1.
                _imageIndex.SetImageResource(IndexImages[position]);
                _labelDetail.Text = row.Detail;
                // A null or empty detail hides the line so the row collapses to one line.
                _labelDetail.Visibility = string.IsNullOrEmpty(row.Detail) ? ViewStates.Gone : ViewStates.Visible;
                _imageSelected.Visibility = row.Selected ? ViewStates.Visible : ViewStates.Gone;
            }
        }
    }
}
