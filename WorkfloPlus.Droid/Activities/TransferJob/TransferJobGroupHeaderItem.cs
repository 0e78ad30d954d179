/*
 * List entry holding the heading text shown above a group of users.
 */
namespace WorkfloPlus.Droid.Activities.TransferJob
{
    public class TransferJobGroupHeaderItem : ITransferJobItem
    {
        public string GroupHeaderText { get; set; }
    }
}
