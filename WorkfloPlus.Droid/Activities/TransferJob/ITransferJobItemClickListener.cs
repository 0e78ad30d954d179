/*
 * Callback interface that reports which user was selected in the transfer-job list.
 */
using WorkfloPlus.Core.WebApi.Workflows.DataContracts;

namespace WorkfloPlus.Droid.Activities.TransferJob
{
    public interface ITransferJobItemClickListener
    {
        void UserSelected(User user);
    }
}
