/*
 * Data carried by a deep link: the workflow's id and its title.
 */
using System;

namespace Cyriro.Mobile.Models.DeepLink
{
    public class DeepLinkModel
    {
        public Guid WorkflowId { get; set; }

        public string Title { get; set; }
    }
}
