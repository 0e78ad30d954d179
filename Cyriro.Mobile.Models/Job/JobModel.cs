/*
 * A job with its id, name, comments, active version id and the model of a version.
 */
using System;

namespace Cyriro.Mobile.Models.Job
{
    public class JobModel
    {
        public Guid JobId { get; set; }

        public string Name { get; set; }

        public Guid ActiveVersionId { get; set; }

        public string Comments { get; set; }

        public JobVersionModel JobVersionModel { get; set; }
    }
}
