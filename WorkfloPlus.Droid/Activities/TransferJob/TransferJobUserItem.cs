/*
 * List entry that wraps one User so the adapter can bind it as a row.
 */
using WorkfloPlus.Core.WebApi.Workflows.DataContracts;

namespace WorkfloPlus.Droid.Activities.TransferJob
{
    public class TransferJobUserItem : ITransferJobItem
    {
        public User User { get; set; }
    }
}
