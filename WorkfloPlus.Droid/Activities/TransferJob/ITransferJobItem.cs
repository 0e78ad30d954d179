namespace WorkfloPlus.Droid.Activities.TransferJob
{
    /// <summary>
    /// A row of the transfer list: a letter header or a user.
    /// </summary>
    public interface ITransferJobItem
    {
    }
}
