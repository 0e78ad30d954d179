/*
 * Starts a job instance from scanned QR code text, and counts scheduled jobs in state 0. The QR
 * text is parsed into a deep link, and its workflow id is used to look up a job. The job's active
 * version is then started under the deep link's title, or under the job's name when that title is
 * empty. Null comes back when the text is empty, cannot be parsed or names no job the service
 * returns, and only the unparseable case is logged.
 */
using Cyriro.Mobile.Models.DeepLink;
using Cyriro.Mobile.Models.Job;
using System.Threading.Tasks;
using WorkfloPlus.Core.Services;
using WorkfloPlus.Core.ViewModels.Support;
using ILogger = Cyriro.Mobile.Application.Support.Logging.ILogger;

namespace WorkfloPlus.Core.Controllers
{
    public class JobInstanceStartController : IJobInstanceStartController
    {
        private readonly IJobService _jobService;
        private readonly IJobInstanceService _jobInstanceService;
        private readonly IScheduledJobService _scheduledJobService;
        private readonly ILogger _logger;
        private readonly IDeepLinkParser _deepLinkParser;

        public JobInstanceStartController(IJobService jobService, IJobInstanceService jobInstanceService,
            ILogger logger, IDeepLinkParser deepLinkParser, IScheduledJobService scheduledJobService)
        {
            _jobService = jobService;
            _jobInstanceService = jobInstanceService;
            _logger = logger;
            _deepLinkParser = deepLinkParser;
            _scheduledJobService = scheduledJobService;
        }

        public async Task<JobInstanceModel> StartJobInstanceFromQrCodeAsync(string qrCodeData)
        {
            // Stays null on every failure path, so callers must check the result for null.
            JobInstanceModel jobInstance = null;
            if (!string.IsNullOrEmpty(qrCodeData))
            {
                (bool parsed, DeepLinkModel deepLink) = _deepLinkParser.ParseDeepLink(qrCodeData);
                if (parsed)
                {
                    JobModel job = await _jobService.GetJobByJobIdAsync(deepLink.WorkflowId, null);
                    if (job != null)
                    {
                        // Example: a deep link whose Title is empty, for a job named Pump check,
                        // starts an instance titled Pump check.
                        string title = string.IsNullOrEmpty(deepLink.Title) ? job.Name : deepLink.Title;
                        jobInstance = await _jobInstanceService.StartNewJobInstanceAsync(job.JobId, title,
                            job.ActiveVersionId, null, null);
                    }
                }
                else
                {
                    _logger.Error($"Invalid QR code data: {qrCodeData}");
                }
            }

            return jobInstance;
        }

        public async Task<int> GetCountOfScheduledWorkSummaryScheduledJobModels()
        {
            // State 0 (New) is the only state asked for; the count is of whatever list the service
            // returns for it.
            var scheduledJobModels = await _scheduledJobService.GetAllScheduledJobsAsync(new[] { 0 });
            return scheduledJobModels.Count;
        }
    }
}
