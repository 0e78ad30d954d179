namespace WorkfloPlus.Realwear.Fragments.ProcedureSteps.Decision
{
    /// <summary>
    /// The decision step's host for the grid's "more options" entry: it opens the full list.
    /// </summary>
    public interface IDecisionHandler
    {
        void ShowMoreOptions();
    }
}
