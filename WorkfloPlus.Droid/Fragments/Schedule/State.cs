namespace WorkfloPlus.Droid.Fragments.Schedule
{
    /// <summary>
    /// The current state of the loader shimmers, which affect what is shown in the UI
    /// </summary>
    public enum State
    {
        Loading,
        Loaded
    }
}
