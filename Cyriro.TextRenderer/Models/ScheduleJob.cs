/*
 * Schedule information attached to a job through JobMetadata.Schedule.
 */
using System;

namespace Cyriro.TextRenderer.Models
{
    public class ScheduleJob
    {
        public string ScheduleId { get; set; }
        public DateTime? Start { get; set; }
        public string Key { get; set; }
        public string CreatorId { get; set; }
    }
} 
