using System;

namespace Cyriro.Mobile.Models.Resource
{
    public class ResourceModel
    {
        public Guid ResourceId { get; set; }

        public Guid JobInstanceId { get; set; }

        // The JobInstanceStepId of the step the resource belongs to.
        public Guid UniqueStepId { get; set; }

        public ResourceStatus ResourceStatus { get; set; }
    }
}
