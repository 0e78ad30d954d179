using AndroidX.Lifecycle;

namespace WorkfloPlus.AndroidViewModels
{
    /// <summary>
    /// Holds the job's Core view model for the activity's lifetime, so the step fragments it hosts
    /// (taken from the activity's ViewModelProvider) reach the same one. The activity sets CoreViewModel.
    /// </summary>
    public class InJobViewModel : ViewModel
    {
        public WorkfloPlus.Core.ViewModels.InJobViewModel CoreViewModel { get; set; }

        protected override void OnCleared()
        {
            CoreViewModel = null;
            base.OnCleared();
        }
    }
}
