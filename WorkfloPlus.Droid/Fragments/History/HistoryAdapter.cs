/*
 * Feeds a RecyclerView of work summaries. UpdateWorkSummaries swaps in a new list and triggers a
 * full rebind, OnCreateViewHolder inflates a history row, and OnBindViewHolder hands the summary
 * at each position to that row's holder. The view model is passed to every holder as its click
 * listener. One date formatter, resolved from the app container, is shared by all rows.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Util;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using Autofac;
using Cyriro.Mobile.Models.WorkSummary;
using WorkfloPlus.Core;
using WorkfloPlus.Core.ViewModels;
using WorkfloPlus.Core.ViewModels.Support;
using WorkfloPlus.Core.ViewUtilities;

namespace WorkfloPlus.Droid.Fragments.History
{
    public class HistoryAdapter : RecyclerView.Adapter
    {
        private readonly Context _context;
        private readonly JobHistoryViewModel _viewModel;
        private readonly IDateTimeFormatter _dateTimeFormatter;
        public override int ItemCount => _workSummaries.Count;

        /// <summary>
        /// Starts empty, so ItemCount is 0 before the first update. UpdateWorkSummaries replaces
        /// this reference with the caller's list.
        /// </summary>
        private IList<WorkSummaryModel> _workSummaries = new List<WorkSummaryModel>();

        public HistoryAdapter(Context context,
            JobHistoryViewModel viewModel)
        {
            _context = context;
            _viewModel = viewModel;
            _dateTimeFormatter = WorkfloPlus.Core.App.Container.Resolve<IDateTimeFormatter>();
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent,
            int viewType)
        {
            View view = LayoutInflater.FromContext(_context).Inflate(Resource.Layout.HistoryItem, parent, false);

            return new HistoryItemViewHolder(_viewModel, view, _context, _dateTimeFormatter);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder,
            int position)
        {
            switch (holder)
            {
                // Rows of any other holder type are left unbound.
                case HistoryItemViewHolder historyItemViewHolder:
                {
                    historyItemViewHolder.Setup(_workSummaries[position], position);
                    break;
                }
            }
        }

        public void UpdateWorkSummaries(IList<WorkSummaryModel> workSummaries)
        {
            _workSummaries = workSummaries;

            // Rebinds every row, because the adapter does not compare the old list with the new
            // one.
            NotifyDataSetChanged();
        }
    }
}
