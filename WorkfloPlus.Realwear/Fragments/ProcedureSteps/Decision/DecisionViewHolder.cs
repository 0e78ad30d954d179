/*
 * Holds one decision row's index image, option button and select-item button. It forwards a click
 * on any of them, or on the row itself, to the adapter's ItemClicked.
 */
using System;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using WorkfloPlus.Core.LocalizationStrings.Generic;

namespace WorkfloPlus.Realwear.Fragments.ProcedureSteps.Decision
{
    public class DecisionViewHolder : RecyclerView.ViewHolder
    {
        private readonly DecisionAdapter _adapter;
        private readonly Button _buttonSelectItem;
        /// <summary>
        /// Zero-based adapter position, set on each bind and used to choose the row's index images.
        /// </summary>
        public int ItemPosition { get; set; }
        public ImageView ImageIndex { get; private set; }
        public Button ButtonDecisionOption { get; private set; }

        public DecisionViewHolder(DecisionAdapter adapter, View itemView)
            : base(itemView)
        {
            _adapter = adapter;
            ImageIndex = itemView.FindViewById<ImageView>(Resource.Id.image_index);
            ButtonDecisionOption = itemView.FindViewById<Button>(Resource.Id.button_decision_option);
            _buttonSelectItem = itemView.FindViewById<Button>(Resource.Id.button_select_item);

            // Three click sources share one handler, so each acts as the same selection. The
            // handlers are attached once, in the constructor.
            itemView.Click += ItemView_Click;
            _buttonSelectItem.Click += ItemView_Click;
            ButtonDecisionOption.Click += ItemView_Click;
        }

        public void SetButtonName(string decisionText)
        {
            ButtonDecisionOption.Text = decisionText;
        }

        public void SetIndex(int index)
        {
            _buttonSelectItem.Text = string.Format(GenericStrings.RealwearSelectItem, index);
        }

        private async void ItemView_Click(object sender, EventArgs e)
        {
            await _adapter.ItemClicked(this);
        }
    }
}
