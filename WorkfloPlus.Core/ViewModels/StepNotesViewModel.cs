using Cyriro.Mobile.Application.Support.Analytics;
using WorkfloPlus.Core.Controllers;
using InJobStrings = WorkfloPlus.Core.LocalizationStrings.InJob.InJob;

namespace WorkfloPlus.Core.ViewModels
{
    /// <summary>
    /// Notes of a step: the screen edits the text it is given and hands it back.
    /// </summary>
    public class StepNotesViewModel : BaseViewModel
    {
        public override string AnalyticsScreenName => "StepNotes";

        public string TitleText => InJobStrings.Notes;
        public string NotesHintText => InJobStrings.NotesHint;

        public StepNotesViewModel(IAnalytics analytics, IAutoSignoutController autoSignoutController)
            : base(analytics, autoSignoutController)
        {
        }
    }
}
