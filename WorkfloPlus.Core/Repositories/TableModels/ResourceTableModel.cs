using System;
using Cyriro.Mobile.Models.Resource;
using SQLite;

namespace WorkfloPlus.Core.Repositories.TableModels
{
    /// <summary>
    /// Resource (media file) captured on a step; mirrors ResourceModel.
    /// </summary>
    public class ResourceTableModel
    {
        [PrimaryKey]
        public Guid ResourceId { get; set; }

        [Indexed]
        public Guid JobInstanceId { get; set; }

        public Guid UniqueStepId { get; set; }

        public ResourceStatus ResourceStatus { get; set; }
    }
}
