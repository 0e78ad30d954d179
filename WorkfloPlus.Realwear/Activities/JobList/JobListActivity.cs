using Android.App;
using WorkfloPlus.Core.LocalizationStrings.Schedule;

namespace WorkfloPlus.Realwear.Activities.JobList
{
    /// <summary>
    /// The user's unfinished jobs (the schedule view model's work summaries); picking one opens its
    /// job details.
    /// </summary>
    [Activity(Theme = "@style/AppTheme")]
    public class JobListActivity : Schedule.ScheduleActivity
    {
        protected override string TitleText => ScheduleStrings.ExistingJobs;

        protected override int ItemCount => ViewModel.WorkSummaries?.Count ?? 0;

        protected override string GetItemText(int index) => ViewModel.WorkSummaries[index].Title;

        protected override string GetItemDetail(int index) => WorkSummaryDetail(ViewModel.WorkSummaries[index]);

        protected override void OnItemSelected(int index) => ViewModel.WorkSummaryItemSelected(index);
    }
}
