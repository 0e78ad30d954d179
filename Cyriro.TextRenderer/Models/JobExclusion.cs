/*
 * One edit of a job's exclusion flag, with who made it and why.
 */
using System;

namespace Cyriro.TextRenderer.Models
{
    public class JobExclusion
    {
        public DateTime TimeEdited { get; set; }
        public string UserId { get; set; }
        public string Reason { get; set; }
        public bool IsExcluded { get; set; }
    }
} 
