/*
 * Turns stored data into list rows. Job instances become rows for the unfinished and finished
 * lists, jobs become rows for starting new work, and scheduled jobs become rows of their own. Rows
 * are first built from storage. PopulateWorkflowFileAvailabilityAndDownloadingStatusAsync then
 * fills in the file state, and download progress messages keep updating the same row objects in
 * place. Scheduled jobs are loaded on each build to mark group and overdue job instances, and each
 * call reads the date-time provider only once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cyriro.Mobile.Application.Support.DateTimeProvider;
using Cyriro.Mobile.Application.Support.Messenger.Messages;
using Cyriro.Mobile.Models.Job;
using Cyriro.Mobile.Models.Scheduler;
using Cyriro.Mobile.Models.WorkSummary;
using WorkfloPlus.Core.Services;
using WorkfloPlus.Core.WebApi.Scheduler.DataContracts;

namespace WorkfloPlus.Core.Controllers
{
    /// <summary>
    /// Builds the rows of the job lists from the stored jobs, job instances, suggestions and
    /// scheduled jobs, and keeps their workflow file state up to date.
    /// </summary>
    public class WorkSummaryController : IWorkSummaryController
    {
        private readonly IJobInstanceStorageService _jobInstanceStorageService;
        private readonly IJobService _jobService;
        private readonly IScheduledJobService _scheduledJobService;
        private readonly ISyncScheduledJobsService _syncScheduledJobsService;
        private readonly ISyncWorkflowFileService _syncWorkflowFileService;
        private readonly IDateTimeProvider _dateTimeProvider;

        public WorkSummaryController(IJobInstanceStorageService jobInstanceStorageService, IJobService jobService,
            IScheduledJobService scheduledJobService, ISyncScheduledJobsService syncScheduledJobsService,
            ISyncWorkflowFileService syncWorkflowFileService, IDateTimeProvider dateTimeProvider)
        {
            _jobInstanceStorageService = jobInstanceStorageService;
            _jobService = jobService;
            _scheduledJobService = scheduledJobService;
            _syncScheduledJobsService = syncScheduledJobsService;
            _syncWorkflowFileService = syncWorkflowFileService;
            _dateTimeProvider = dateTimeProvider;
        }

        /// <summary>
        /// Only workflows on the device are suggested, most probable first, each once.
        /// </summary>
        public async Task<IList<WorkflowSuggestionModel>> GetWorkflowSuggestionsAsync()
        {
            // A null result from either store counts as empty, and the job ids go into a set for
            // the lookup below.
            var suggestions = await _jobInstanceStorageService.GetAllJobSuggestionsAsync() ?? Enumerable.Empty<JobSuggestionModel>();
            var jobIds = new HashSet<Guid>((await _jobService.GetAllJobAsync() ?? Enumerable.Empty<JobModel>()).Select(j => j.JobId));

            // Sorting comes before grouping because GroupBy keeps the source order inside each
            // group and orders the groups by their first element. So g.First() is the most
            // probable suggestion for its workflow, and workflows come out highest probability
            // first. For example, A 0.9, B 0.7, A 0.4 gives A with the title and reason of its 0.9
            // entry, then B.
            return suggestions
                .Where(s => jobIds.Contains(s.WorkflowId))
                .OrderByDescending(s => s.Probability)
                .GroupBy(s => s.WorkflowId)
                .Select(g => new WorkflowSuggestionModel { WorkflowId = g.Key, Title = g.First().WorkflowTitle, Reason = g.First().Reason })
                .ToList();
        }

        public async Task<IList<WorkSummaryModel>> GetUnfinishedWorkSummariesAsync()
        {
            // True lets rows be marked overdue; finished rows are never marked overdue.
            return await CreateWorkSummariesAsync(await _jobInstanceStorageService.GetUnfinishedJobInstancesAsync(), true);
        }

        public async Task<IList<WorkSummaryModel>> GetFinishedWorkSummariesAsync()
        {
            return await CreateWorkSummariesAsync(await _jobInstanceStorageService.GetFinishedJobInstancesAsync(), false);
        }

        /// <summary>
        /// One row per workflow on the device, by name, for its current version.
        /// </summary>
        public async Task<IList<WorkSummaryModel>> GetWorkSummariesBasedOnJobModelAsync()
        {
            var jobs = await _jobService.GetAllJobAsync() ?? Enumerable.Empty<JobModel>();

            // Sorted with current-culture rules ignoring case, so "alpha" comes before "Beta".
            // Date is null when no version is loaded on the job.
            return jobs
                .OrderBy(j => j.Name, StringComparer.CurrentCultureIgnoreCase)
                .Select(j => new WorkSummaryModel
                {
                    JobId = j.JobId,
                    JobVersionId = j.JobVersionModel?.VersionId ?? j.ActiveVersionId,
                    Title = j.Name,
                    Date = j.JobVersionModel?.LastUpdated,
                    Status = JobInstanceStatus.NotStarted
                })
                .ToList();
        }

        /// <summary>
        /// Rows are processed in turn. Each row costs one file check and, only when the file is not
        /// unpacked, one awaited download query.
        /// </summary>
        public async Task PopulateWorkflowFileAvailabilityAndDownloadingStatusAsync(IList<WorkSummaryModel> workSummaries)
        {
            foreach (var workSummary in workSummaries)
            {
                var unpacked = _syncWorkflowFileService.WorkflowFileExists(workSummary.JobId, workSummary.JobVersionId);
                // && skips the download query for unpacked files, which are never shown as
                // downloading.
                workSummary.IsDownloading = !unpacked
                    && await _syncWorkflowFileService.IsDownloadingAsync(workSummary.JobId, workSummary.JobVersionId);
                // A zip not unpacked yet is fully downloaded once no download of it runs, as a
                // finished download counts below.
                workSummary.IsWorkflowFileAvailable = unpacked || !workSummary.IsDownloading && _syncWorkflowFileService.WorkflowZipExists(workSummary.JobVersionId);
            }
        }

        /// <summary>
        /// A finished download counts as available, as the file is on the device to be unpacked.
        /// </summary>
        public void UpdateWorkSummariesForDownloadProgressMessage(IList<WorkSummaryModel> workSummaries, DownloadProgressMessage downloadProgressMessage)
        {
            // Matches on both job id and version id, so rows for other versions of the same job
            // are left alone. Several rows can match, for example several job instances of one
            // version.
            var matching = workSummaries.Where(w => w.JobId == downloadProgressMessage.JobId && w.JobVersionId == downloadProgressMessage.VersionId);

            foreach (var workSummary in matching)
            {
                switch (downloadProgressMessage.DownloadStatus)
                {
                    // Any status with HasError set, and any status not listed, goes to the default
                    // branch.
                    case FileDownloadStatus.InProgress when !downloadProgressMessage.HasError:
                    case FileDownloadStatus.Downloading when !downloadProgressMessage.HasError:
                        // The cast truncates rather than rounds, so 99.9 shows as 99.
                        workSummary.DownloadPercentage = (int)downloadProgressMessage.PercentComplete;
                        workSummary.IsDownloading = true;
                        break;
                    case FileDownloadStatus.Finished when !downloadProgressMessage.HasError:
                    case FileDownloadStatus.Completed when !downloadProgressMessage.HasError:
                        workSummary.DownloadPercentage = 100;
                        workSummary.IsWorkflowFileAvailable = true;
                        workSummary.IsDownloading = false;
                        break;
                    default:
                        workSummary.DownloadPercentage = 0;
                        // On an error or any other status the row falls back to whether the file
                        // is unpacked. Unlike in the populate method, a zip still on the device
                        // does not count here.
                        workSummary.IsWorkflowFileAvailable = _syncWorkflowFileService.WorkflowFileExists(workSummary.JobId, workSummary.JobVersionId);
                        workSummary.IsDownloading = false;
                        break;
                }
            }
        }

        /// <summary>
        /// Scheduled jobs not yet completed or abandoned: overdue and priority jobs first, then by
        /// due date, then the most recently updated.
        /// </summary>
        public async Task<IList<WorkSummaryScheduledJobModel>> GetWorkSummaryScheduledJobModels()
        {
            // One reading of the clock serves the whole list, so every row is judged against the
            // same instant.
            var now = _dateTimeProvider.GetCurrentDateTime();
            var scheduledJobs = await _scheduledJobService.GetAllScheduledJobsAsync() ?? new List<ScheduledJobModel>();

            // OrderByDescending on a bool puts true first. Among equals, a missing due date sorts
            // last through MaxValue and a missing update time sorts last through MinValue. For
            // example, an overdue job due yesterday, a priority job due next week and a plain job
            // due tomorrow come out in that order.
            return scheduledJobs
                .Where(j => j.State != ScheduledJobState.ActiveCompletion && j.State != ScheduledJobState.Abandon)
                .Select(j => new WorkSummaryScheduledJobModel
                {
                    ScheduledJobId = j.JobId,
                    Title = j.Name,
                    Status = j.State,
                    DueByDate = j.DueByDate,
                    Updated = j.Updated,
                    Priority = j.Priority,
                    IsOverdue = IsOverdue(j.DueByDate, now)
                })
                .OrderByDescending(j => j.IsOverdue || j.Priority)
                .ThenBy(j => j.DueByDate ?? DateTime.MaxValue)
                .ThenByDescending(j => j.Updated ?? DateTime.MinValue)
                .ToList();
        }

        public Task<ScheduledJobModel> GetWorkSummaryScheduledJobModelByScheduledJobId(string id)
        {
            // Only reads; unlike ViewScheduledJobModel it never changes the job's state.
            return _scheduledJobService.GetScheduledJobByScheduledJobIdAsync(id);
        }

        /// <summary>
        /// The first view of a new scheduled job marks it as viewed and sends that state to the
        /// server; later views leave it unchanged. Null when there is no such job.
        /// </summary>
        public async Task<ScheduledJobModel> ViewScheduledJobModel(string id)
        {
            var scheduledJob = await _scheduledJobService.GetScheduledJobByScheduledJobIdAsync(id);
            // Relies on the enum order: every state at or after ViewedFirst counts as already
            // viewed.
            if (scheduledJob == null || scheduledJob.State >= ScheduledJobState.ViewedFirst)
            {
                return scheduledJob;
            }

            // The local change is made first, then the sync service is told which id changed. The
            // model returned is the one from the view call.
            scheduledJob = await _scheduledJobService.ViewScheduledJobModelAsync(id);
            await _syncScheduledJobsService.ScheduledJobUpdated(id);

            return scheduledJob;
        }

        /// <summary>
        /// Newest first. A job instance of a scheduled job is a group job when that job is assigned
        /// to several users; an unfinished one is overdue once the job's due date (or its own
        /// scheduled date) has passed.
        /// </summary>
        private async Task<IList<WorkSummaryModel>> CreateWorkSummariesAsync(IEnumerable<JobInstanceModel> jobInstances, bool unfinished)
        {
            var now = _dateTimeProvider.GetCurrentDateTime();
            // Keyed by scheduled job id. Entries without an id are dropped, because a dictionary
            // key cannot be null, and the first copy of a duplicate id is kept.
            var scheduledJobs = (await _scheduledJobService.GetAllScheduledJobsAsync() ?? new List<ScheduledJobModel>())
                .Where(j => j.JobId != null)
                .GroupBy(j => j.JobId)
                .ToDictionary(g => g.Key, g => g.First());

            var workSummaries = new List<WorkSummaryModel>();
            // Newest first by last update, and a null list gives no rows.
            foreach (var jobInstance in (jobInstances ?? Enumerable.Empty<JobInstanceModel>()).OrderByDescending(i => i.LastUpdatedDate))
            {
                ScheduledJobModel scheduledJob = null;
                if (jobInstance.ScheduledJobId != null)
                {
                    // A scheduled job id with no match leaves scheduledJob null. The row is then
                    // not a group, and the overdue check falls back to the instance's own
                    // scheduled date.
                    scheduledJobs.TryGetValue(jobInstance.ScheduledJobId, out scheduledJob);
                }

                // IsGroup is false when there is no scheduled job or no assigned list, because a
                // lifted comparison with null is false. Two or more assigned users make it true.
                workSummaries.Add(new WorkSummaryModel
                {
                    JobId = jobInstance.JobId,
                    JobVersionId = jobInstance.JobVersionId,
                    JobInstanceId = jobInstance.JobInstanceId,
                    ScheduledJobId = jobInstance.ScheduledJobId,
                    Title = jobInstance.Name,
                    Date = jobInstance.LastUpdatedDate,
                    Status = jobInstance.Status,
                    IsGroup = scheduledJob?.AssignedUserIds?.Count > 1,
                    IsOverdue = unfinished && IsOverdue(scheduledJob?.DueByDate ?? jobInstance.ScheduledDate, now)
                });
            }

            return workSummaries;
        }

        private static bool IsOverdue(DateTime? dueDate, DateTime now)
        {
            // Both values are converted to UTC before comparing, and ToUniversalTime treats an
            // Unspecified kind as local. A due time of 09:00 UTC against 10:00 UTC now gives true,
            // and no due date gives false.
            return dueDate.HasValue && dueDate.Value.ToUniversalTime() < now.ToUniversalTime();
        }
    }
}
