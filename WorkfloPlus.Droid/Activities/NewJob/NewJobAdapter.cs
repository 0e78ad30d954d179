/*
 * Holds the latest list of work summaries, which UpdateWorkSummaries replaces whole and redraws
 * with NotifyDataSetChanged. Rows bind by position, and a tapped row's position is sent straight
 * to the view model.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using Cyriro.Mobile.Models.WorkSummary;
using WorkfloPlus.Core.ViewModels;

namespace WorkfloPlus.Droid.Activities.NewJob
{
    /// <summary>
    /// One row per workflow a job can be started from; a tapped row goes to the view model by its
    /// position.
    /// </summary>
    public class NewJobAdapter : RecyclerView.Adapter
    {
        private readonly Context _context;
        private readonly NewJobViewModel _viewModel;
        /// <summary>
        /// Never null: it starts empty, and a null update is replaced with an empty list, so
        /// ItemCount is 0 rather than throwing.
        /// </summary>
        private IList<WorkSummaryModel> _workSummaries = new List<WorkSummaryModel>();

        public NewJobAdapter(Context context, NewJobViewModel viewModel)
        {
            _context = context;
            _viewModel = viewModel;
        }

        public override int ItemCount => _workSummaries.Count;

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var view = LayoutInflater.FromContext(_context).Inflate(Resource.Layout.new_job_item, parent, false);
            // The holder gets the adapter so that a tap can call ItemClicked with its row's
            // position.
            return new NewJobItemViewHolder(this, view, _context);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            ((NewJobItemViewHolder)holder).Setup(_workSummaries[position], position);
        }

        public void UpdateWorkSummaries(IList<WorkSummaryModel> workSummaries)
        {
            _workSummaries = workSummaries ?? new List<WorkSummaryModel>();
            NotifyDataSetChanged();
        }

        public void ItemClicked(int position)
        {
            // The position indexes the list last given to UpdateWorkSummaries; the view model
            // receives that index unchanged.
            _viewModel.WorkSummaryItemSelected(position);
        }
    }
}
