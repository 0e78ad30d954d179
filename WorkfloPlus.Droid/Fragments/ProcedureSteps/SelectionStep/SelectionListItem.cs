/*
 * A selectable list row: its display text and whether it is selected.
 */
namespace WorkfloPlus.Droid.Fragments.ProcedureSteps.SelectionStep
{
    public class SelectionListItem
    {
        public bool IsSelected { get; set; }

        public string ItemText { get; set; }
    }
}
