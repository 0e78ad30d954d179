/*
 * The states an approval can be in, including approval not being required.
 */
namespace Cyriro.Mobile.Models.Approval
{
    public enum ApprovalStatus
    {
        Pending,
        OnHold,
        Rejected,
        NotRequired
    }
}
