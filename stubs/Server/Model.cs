// Stand-in for the WorkfloPlus server and identity provider: the shapes of its data files and of
// what it keeps. Property names are the JSON names (PascalCase, as the app's Newtonsoft contracts).
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace WorkfloPlus.StandIn.Server
{
    public class TeamData
    {
        public string Name { get; set; }
        public string ClientId { get; set; }
        public string SigningKey { get; set; }
        public int AccessTokenSeconds { get; set; } = 3600;
        public int RefreshTokenDays { get; set; } = 30;
        public int DeviceCodeMinutes { get; set; } = 10;
        public string DemoUser { get; set; }
        // PublicTeamConfig without Name: LocalOptions, GoogleOptions, AzureOptions, Auth0Options.
        public JsonObject Public { get; set; }
        // ServerSettingsModel.
        public JsonObject Settings { get; set; }
    }

    public class UserData
    {
        public static readonly string[] DefaultScopes =
        {
            "https://www.workfloplus.com/auth/job.read", "https://www.workfloplus.com/auth/reports.read"
        };

        public string UserId { get; set; }
        public string Username { get; set; }
        public string Email { get; set; }
        public string Name { get; set; }
        public string Password { get; set; }
        public bool Executor { get; set; } = true;
        public bool Locked { get; set; }
        public string[] Scopes { get; set; }

        public bool HasScope(string scope) => Array.IndexOf(Scopes ?? DefaultScopes, scope) >= 0;
    }

    public class WorkflowData
    {
        public Guid TemplateId { get; set; }
        public string Name { get; set; }
        public List<string> UserIds { get; set; }
        public List<VersionData> Versions { get; set; } = new List<VersionData>();
    }

    public class VersionData
    {
        public Guid VersionId { get; set; }
        public string Version { get; set; }
        public string Description { get; set; }
        public DateTime LastUpdated { get; set; }
        public string UploadedBy { get; set; }
        public string Author { get; set; }
        public string Folder { get; set; }
    }

    // ScheduledJobModel; State is the ScheduledJobState name.
    public class ScheduledJobData
    {
        public string JobId { get; set; }
        public DateTime Created { get; set; }
        public DateTime? Updated { get; set; }
        public string State { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public bool Priority { get; set; }
        public DateTime? DueByDate { get; set; }
        public List<string> AssignedUserIds { get; set; } = new List<string>();
        public List<TaskData> Tasks { get; set; } = new List<TaskData>();
    }

    // ScheduledTask; State is the ScheduledTaskState name (Start, Pause, Complete or Abandon).
    public class TaskData
    {
        public string TaskId { get; set; }
        public string ArtifactId { get; set; }
        public string ParentScheduledJobId { get; set; }
        public string ClientJobId { get; set; }
        public string State { get; set; }
        public DateTime? Updated { get; set; }
    }

    public class CollectionData
    {
        public Guid CollectionId { get; set; }
        public string Name { get; set; }
        public DateTime Created { get; set; }
        public DateTime LastUpdated { get; set; }
        public DateTime DataLastChanged { get; set; }
        public string File { get; set; }
    }

    // A job as last posted to /jobs/v1/basicSync (the app's JobModel, kept as sent).
    public class StoredJob
    {
        public string JobId { get; set; }
        public string ClientJobId { get; set; }
        public string OwnerId { get; set; }
        public DateTime Received { get; set; }
        public JsonObject Job { get; set; }
    }

    // ApprovalResponse plus who asked for it.
    public class ApprovalData
    {
        public Guid ApprovalId { get; set; }
        public string JobId { get; set; }
        public DateTime Created { get; set; }
        public string[] Recipients { get; set; }
        public string StepId { get; set; }
        public string StepNumber { get; set; }
        public string StepTitle { get; set; }
        public string StepDescription { get; set; }
        public string WorkflowId { get; set; }
        public string ApproverComment { get; set; }
        public string ApproverName { get; set; }
        public bool? ApprovalDecision { get; set; }
        public DateTime? ApprovalTime { get; set; }
        public bool Cancelled { get; set; }
        public string RequestedBy { get; set; }
    }

    // Details of an uploaded resource (the multipart fields of its blocks).
    public class ResourceData
    {
        public Guid ResourceId { get; set; }
        public string FileName { get; set; }
        public string FileExtension { get; set; }
        public string FileContentType { get; set; }
        public string FileHash { get; set; }
        public long Size { get; set; }
        public int BlockCount { get; set; }
        public bool Complete { get; set; }
        public string UserId { get; set; }
        public DateTime Updated { get; set; }
    }

    public class RefreshTokenData
    {
        public string Token { get; set; }
        public string UserId { get; set; }
        public string ClientId { get; set; }
        public DateTime Expires { get; set; }
    }

    public class DeviceSession
    {
        public Guid SessionId { get; set; }
        public string Code { get; set; }
        public DateTime Expires { get; set; }
        public string UserId { get; set; }
        public bool Used { get; set; }
    }
}
