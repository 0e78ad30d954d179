/*
 * A step with its own values; its ApprovalId and ApprovalStatus strings are parsed into a Guid and
 * an enum by the step builder.
 */
namespace WorkfloPlus.Core.WebApi.Jobs.DataContracts
{
    public class SingleStep : BaseStep
    {
        public string[] Values { get; set; }

        public string[] ValueResourceIds { get; set; }

        public string ApprovalId { get; set; }

        public string ApprovalStatus { get; set; }
    }
}
