/*
 * Row for a suggested workflow: Setup stores the workflow id and shows the title, and a tap hands
 * that id to the view model.
 */
using System;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Cyriro.Mobile.Models.WorkSummary;
using WorkfloPlus.Core.ViewModels;

namespace WorkfloPlus.Droid.Fragments.Schedule
{
    public class SuggestionItemViewHolder : RecyclerView.ViewHolder
    {
        /// <summary>
        /// Id of the currently bound suggestion; the click handler reads it at tap time, so it
        /// follows rebinding.
        /// </summary>
        Guid _id;

        readonly ScheduleViewModel _viewModel;
        readonly TextView _jobNameLabel;

        public SuggestionItemViewHolder(ScheduleViewModel viewModel, View view) : base(view)
        {
            _viewModel = viewModel;
            _jobNameLabel = view.FindViewById<TextView>(Resource.Id.label_name);

            view.Click += ItemView_Click;
        }

        public void Setup(WorkflowSuggestionModel model)
        {
            _id = model.WorkflowId;
            _jobNameLabel.Text = model.Title;
        }

        void ItemView_Click(object sender, EventArgs e)
        {
            _viewModel.SuggestionItemSelected(_id);
        }
    }
}
