using WorkfloPlus.Core.WebApi.Workflows.DataContracts;

namespace WorkfloPlus.Realwear.Activities.TransferJob
{
    /// <summary>
    /// Told which user a row of the transfer list stands for when the row (or its number) is picked.
    /// </summary>
    public interface ITransferJobItemClickListener
    {
        void ItemClicked(User user);
    }
}
