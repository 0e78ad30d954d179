/*
 * Builds a relative folder path by combining the job id and then the version id.
 */
using System;
using System.IO;

namespace WorkfloPlus.Core
{
    public static class Paths
    {
        public static string GetWorkflowVersionFolderName(Guid jobId, Guid versionId)
        {
            return Path.Combine(jobId.ToString(), versionId.ToString());
        }
    }
}
