/*
 * State of one checklist row: its text, whether it is selected, and how often it was checked.
 */
namespace WorkfloPlus.Droid.Fragments.ProcedureSteps.ChecklistStep
{
    public class ChecklistItem
    {
        public bool IsSelected { get; set; }
        public bool IsChecked { get; set; }
        public int CheckCounter { get; set; }
        public string ItemText { get; set; }
    }
}
