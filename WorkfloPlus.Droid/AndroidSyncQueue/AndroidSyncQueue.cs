/*
 * Schedules the app's background sync work through Android's JobScheduler, behind the
 * platform-neutral IPlatformSyncQueue interface. Four periodic retry jobs use fixed IDs, while
 * one-shot upload and file-download jobs get random IDs from GenerateScheduledJobId, which avoids
 * IDs of jobs already pending. Each queue method builds a persisted JobInfo whose constraints
 * depend on the settings service's intranet flag, logs it, schedules it and only logs a failed
 * result. Job IDs leave this class as strings, which QueryForIdleTasks lists and DequeueTask
 * parses back to ints for cancelling.
 */
using Android.App;
using Android.App.Job;
using Android.Content;
using Android.OS;
using Cyriro.Mobile.Application.Support.Extensions.Droid;
using Cyriro.Mobile.Application.Support.Logging;
using Cyriro.Mobile.Models.Sync;
using Cyriro.Mobile.Services.Support.Sync;
using Java.Lang;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using WorkfloPlus.Core.Services;
using Task = System.Threading.Tasks.Task;

namespace WorkfloPlus.AndroidSyncQueue
{
    /// <summary>
    /// Holds no state of its own beyond the system JobScheduler, so every query reflects what the
    /// platform currently has pending for this app.
    /// </summary>
    public class AndroidSyncQueue : IPlatformSyncQueue
    {
        /// <summary>
        /// Matches JobScheduler's RESULT_SUCCESS. Schedule returns RESULT_FAILURE (0) otherwise,
        /// which every queue method compares against.
        /// </summary>
        private const int AndroidJobSchedulerResultSuccess = 1;

        private const string SyncTaskIdentifier = "synctask";

        /// <summary>
        /// Fixed IDs for the four periodic jobs. JobScheduler replaces an existing job that has the
        /// same ID, so calling a retry queue method again updates that job rather than adding a
        /// second one.
        /// </summary>
        private const int RefreshUserDataSyncJobId = 289;

        private const int JobInstanceUploadRetrySyncJobId = 290;

        private const int ResourceUploadRetrySyncJobId = 291;

        private const int UploadRetrySyncJobId = 292;



        /// <summary>
        /// 15 * 1000 * 60 = 900,000 ms, i.e. 15 minutes, because SetPeriodic takes milliseconds.
        /// Android does not run periodic jobs more often than every 15 minutes.
        /// </summary>
        private const int RefreshUserDataSyncJobInterval = 15 * 1000 * 60;

        private const int JobInstanceUploadRetrySyncJobInterval = 15 * 1000 * 60;

        private const int ResourceUploadRetrySyncJobInterval = 15 * 1000 * 60;

        private const int UploadRetrySyncJobInterval = 15 * 1000 * 60;



        private readonly JobScheduler _jobScheduler;

        private readonly ISettingsService _settingsService;

        private readonly ILogger _logger;


        public AndroidSyncQueue(ILogger logger, ISettingsService settingsService)
        {
            // "jobscheduler" is the value of Context.JobSchedulerService. The application context
            // is used, so the scheduler reference is not tied to any activity.
            _jobScheduler = (JobScheduler)Application.Context.GetSystemService("jobscheduler");
            _settingsService = settingsService;
            _logger = logger;
        }


        public void QueueRefreshUserDataSyncTask()
        {
            var jobServiceName = new ComponentName(Android.App.Application.Context, Java.Lang.Class.FromType(typeof(RefreshUserDataSyncQueueService)));

            JobInfo.Builder jobBuilder;

            // In intranet mode the job is built with no network requirement. Otherwise it waits
            // until any network connection is available.
            if (_settingsService.IntranetMode())
            {
                jobBuilder = new JobInfo.Builder(RefreshUserDataSyncJobId, jobServiceName)
                    .SetOverrideDeadline(0)
                    .SetPersisted(true)
                    .SetPeriodic(RefreshUserDataSyncJobInterval);
            }
            else
            {
                jobBuilder = new JobInfo.Builder(RefreshUserDataSyncJobId, jobServiceName)
                    .SetRequiredNetworkType(NetworkType.Any)
                    .SetPersisted(true)
                    .SetPeriodic(RefreshUserDataSyncJobInterval);
            }

            _logger.Info($"Scheduling JobId=[{RefreshUserDataSyncJobId}] JobService=[{nameof(RefreshUserDataSyncQueueService)}]");

            // A failed Schedule is logged but not thrown, so callers carry on as if the job were
            // queued.
            var result = _jobScheduler.Schedule(jobBuilder.Build());
            if (result != AndroidJobSchedulerResultSuccess)
            {
                _logger.Error($"Failed to schedule JobId=[{RefreshUserDataSyncJobId}] JobService=[{nameof(RefreshUserDataSyncQueueService)}] result=[{result}]");
            }
        }

        public bool IsJobInstanceUploadSyncQueueServicePendingOrActive()
        {
            // ClassName is the fully qualified Java class name of the job's service, so only its
            // ending is compared. JobInstanceUploadSyncQueueRetryService ends in "RetryService",
            // so the periodic retry job does not count as a match.
            return _jobScheduler.AllPendingJobs.Any(x => x.Service.ClassName.EndsWith(nameof(JobInstanceUploadSyncQueueService), StringComparison.InvariantCulture));
        }

        /// <summary>
        /// Contains no await, so it runs synchronously and the returned task has already completed.
        /// </summary>
        public async Task<string> QueueJobInstanceUploadSyncQueueServiceAsync()
        {
            var jobServiceName = new ComponentName(Android.App.Application.Context, Java.Lang.Class.FromType(typeof(JobInstanceUploadSyncQueueService)));

            // A fresh random ID lets several upload jobs of this kind be pending side by side
            // instead of replacing each other.
            var jobId = GenerateScheduledJobId();

            JobInfo.Builder jobBuilder;

            if (_settingsService.IntranetMode())
            {
                // A zero override deadline makes the job eligible to run at once, without waiting
                // for any constraint.
                jobBuilder = new JobInfo.Builder(jobId, jobServiceName)
                    .SetOverrideDeadline(0)
                    .SetPersisted(true);
            }
            else
            {
                jobBuilder = new JobInfo.Builder(jobId, jobServiceName)
                    .SetRequiredNetworkType(NetworkType.Any)
                    .SetPersisted(true);
            }

            _logger.Info($"Scheduling JobId=[{jobId}] JobService=[{nameof(JobInstanceUploadSyncQueueService)}]");

            var result = _jobScheduler.Schedule(jobBuilder.Build());
            if (result != AndroidJobSchedulerResultSuccess)
            {
                _logger.Error($"Failed to schedule JobId=[{jobId}] JobService=[{nameof(JobInstanceUploadSyncQueueService)}] result=[{result}]");
            }

            // The ID is returned whether or not Schedule succeeded.
            return jobId.ToString();
        }

        /// <summary>
        /// Periodic counterpart of the one-shot upload job. Its fixed ID keeps at most one such job
        /// scheduled.
        /// </summary>
        public void QueueJobInstanceUploadSyncQueueRetryService()
        {
            var jobServiceName = new ComponentName(Android.App.Application.Context, Java.Lang.Class.FromType(typeof(JobInstanceUploadSyncQueueRetryService)));

            JobInfo.Builder jobBuilder;

            if (_settingsService.IntranetMode())
            {
                jobBuilder = new JobInfo.Builder(JobInstanceUploadRetrySyncJobId, jobServiceName)
                    .SetOverrideDeadline(0)
                    .SetPersisted(true)
                    .SetPeriodic(JobInstanceUploadRetrySyncJobInterval);
            }
            else
            {
                jobBuilder = new JobInfo.Builder(JobInstanceUploadRetrySyncJobId, jobServiceName)
                    .SetRequiredNetworkType(NetworkType.Any)
                    .SetPersisted(true)
                    .SetPeriodic(JobInstanceUploadRetrySyncJobInterval);
            }

            _logger.Info($"Scheduling JobId=[{JobInstanceUploadRetrySyncJobId}] JobService=[{nameof(JobInstanceUploadSyncQueueRetryService)}]");

            var result = _jobScheduler.Schedule(jobBuilder.Build());
            if (result != AndroidJobSchedulerResultSuccess)
            {
                _logger.Error($"Failed to schedule JobId=[{JobInstanceUploadRetrySyncJobId}] JobService=[{nameof(JobInstanceUploadSyncQueueRetryService)}] result=[{result}]");
            }
        }

        public bool IsResourceUploadSyncQueueServicePendingOrActive()
        {
            // Same suffix match as the job-instance check, against the resource upload service's
            // class name.
            return _jobScheduler.AllPendingJobs.Any(x => x.Service.ClassName.EndsWith(nameof(ResourceUploadSyncQueueService), StringComparison.InvariantCulture));
        }

        /// <summary>
        /// Not async. Task.FromResult wraps the synchronously produced ID.
        /// </summary>
        public Task<string> QueueResourceUploadSyncQueueServiceAsync()
        {
            var jobServiceName = new ComponentName(Android.App.Application.Context, Java.Lang.Class.FromType(typeof(ResourceUploadSyncQueueService)));

            var jobId = GenerateScheduledJobId();

            JobInfo.Builder jobBuilder;

            if (_settingsService.IntranetMode())
            {
                jobBuilder = new JobInfo.Builder(jobId, jobServiceName)
                    .SetOverrideDeadline(0)
                    .SetPersisted(true);
            }
            else
            {
                jobBuilder = new JobInfo.Builder(jobId, jobServiceName)
                    .SetRequiredNetworkType(NetworkType.Any)
                    .SetPersisted(true);
            }

            _logger.Info($"Scheduling JobId=[{jobId}] JobService=[{nameof(ResourceUploadSyncQueueService)}]");

            var result = _jobScheduler.Schedule(jobBuilder.Build());
            if (result != AndroidJobSchedulerResultSuccess)
            {
                _logger.Error($"Failed to schedule JobId=[{jobId}] JobService=[{nameof(ResourceUploadSyncQueueService)}] result=[{result}]");
            }

            return Task.FromResult(jobId.ToString());
        }

        /// <summary>
        /// Periodic resource retry job, scheduled under the fixed ResourceUploadRetrySyncJobId
        /// every 15 minutes.
        /// </summary>
        public void QueueResourceUploadSyncQueueRetryService()
        {
            var jobServiceName = new ComponentName(Android.App.Application.Context, Java.Lang.Class.FromType(typeof(ResourceUploadSyncQueueRetryService)));

            JobInfo.Builder jobBuilder;

            if (_settingsService.IntranetMode())
            {
                jobBuilder = new JobInfo.Builder(ResourceUploadRetrySyncJobId, jobServiceName)
                    .SetOverrideDeadline(0)
                    .SetPersisted(true)
                    .SetPeriodic(ResourceUploadRetrySyncJobInterval);
            }
            else
            {
                jobBuilder = new JobInfo.Builder(ResourceUploadRetrySyncJobId, jobServiceName)
                    .SetRequiredNetworkType(NetworkType.Any)
                    .SetPersisted(true)
                    .SetPeriodic(ResourceUploadRetrySyncJobInterval);
            }

            _logger.Info($"Scheduling JobId=[{ResourceUploadRetrySyncJobId}] JobService=[{nameof(ResourceUploadSyncQueueRetryService)}]");

            var result = _jobScheduler.Schedule(jobBuilder.Build());
            if (result != AndroidJobSchedulerResultSuccess)
            {
                _logger.Error($"Failed to schedule JobId=[{ResourceUploadRetrySyncJobId}] JobService=[{nameof(ResourceUploadSyncQueueRetryService)}] result=[{result}]");
            }
        }

        public string QueueWorkflowFileSyncTask(WorkflowFileSyncTask workflowFileSyncTask)
        {
            var jobServiceName = new ComponentName(Android.App.Application.Context, Java.Lang.Class.FromType(typeof(WorkflowFileDownloadSyncQueueService)));

            var jobId = GenerateScheduledJobId();

            // Unlike the upload jobs, this ignores the intranet flag: the job can always run at
            // once, with no network requirement. The task goes into a PersistableBundle under the
            // key "WorkflowFileSyncTask", so it is kept with the persisted job, and anything
            // reading it must use that key.
            var jobBuilder = new JobInfo.Builder(jobId, jobServiceName)
                .SetOverrideDeadline(0)
                .SetPersisted(true)
                .SetExtras(new PersistableBundle().Store(nameof(WorkflowFileSyncTask), workflowFileSyncTask));

            // Logs the sync task's ID next to the job ID so the two can be matched in the logs.
            _logger.Info($"Scheduling SyncTaskId=[{workflowFileSyncTask.SyncTaskId}] JobId=[{jobId}] JobService=[{nameof(WorkflowFileDownloadSyncQueueService)}]");

            var result = _jobScheduler.Schedule(jobBuilder.Build());
            if (result != AndroidJobSchedulerResultSuccess)
            {
                _logger.Error($"Failed to schedule SyncTaskId=[{workflowFileSyncTask.SyncTaskId}] JobId=[{jobId}] JobService=[{nameof(WorkflowFileDownloadSyncQueueService)}] result=[{result}]");
            }

            return jobId.ToString();
        }


        public IList<string> QueryForIdleTasks()
        {
            // Lists the IDs of every pending job of this app as strings, including the fixed
            // periodic ones such as "289".
            return _jobScheduler.AllPendingJobs.Select(j => j.Id.ToString()).ToList();
        }

        public void DequeueTask(string id)
        {
            _logger.Info($"Cancelling JobId=[{id}]");
            // int.Parse throws for a string that is not an integer, e.g. "abc", so only IDs
            // produced by this class or by QueryForIdleTasks should be passed in.
            _jobScheduler.Cancel(int.Parse(id));
        }

        public void DequeueAllTasks()
        {
            _logger.Info($"Cancelling all jobs");
            // Also removes the four periodic jobs. They stay gone until their queue methods are
            // called again.
            _jobScheduler.CancelAll();
        }


        /// <summary>
        /// Same pattern as the other one-shot uploads: random ID, intranet-dependent constraints,
        /// and the ID string returned.
        /// </summary>
        public Task<string> QueueDataUploadSyncQueueServiceAsync()
        {
            var jobServiceName = new ComponentName(Android.App.Application.Context, Java.Lang.Class.FromType(typeof(DataUploadSyncQueueService)));

            var jobId = GenerateScheduledJobId();

            JobInfo.Builder jobBuilder;

            if (_settingsService.IntranetMode())
            {
                jobBuilder = new JobInfo.Builder(jobId, jobServiceName)
                    .SetOverrideDeadline(0)
                    .SetPersisted(true);
            }
            else
            {
                jobBuilder = new JobInfo.Builder(jobId, jobServiceName)
                    .SetRequiredNetworkType(NetworkType.Any)
                    .SetPersisted(true);
            }

            _logger.Info($"Scheduling JobId=[{jobId}] JobService=[{nameof(DataUploadSyncQueueService)}]");

            var result = _jobScheduler.Schedule(jobBuilder.Build());
            if (result != AndroidJobSchedulerResultSuccess)
            {
                _logger.Error($"Failed to schedule JobId=[{jobId}] JobService=[{nameof(DataUploadSyncQueueService)}] result=[{result}]");
            }

            return Task.FromResult(jobId.ToString());
        }

        /// <summary>
        /// Uses UploadRetrySyncJobId (292), so rescheduling replaces the previous data upload retry
        /// job.
        /// </summary>
        public void QueueDataUploadSyncQueueRetryService()
        {
            var jobServiceName = new ComponentName(Android.App.Application.Context, Java.Lang.Class.FromType(typeof(DataUploadSyncQueueRetryService)));

            JobInfo.Builder jobBuilder;

            if (_settingsService.IntranetMode())
            {
                jobBuilder = new JobInfo.Builder(UploadRetrySyncJobId, jobServiceName)
                    .SetOverrideDeadline(0)
                    .SetPersisted(true)
                    .SetPeriodic(UploadRetrySyncJobInterval);
            }
            else
            {
                jobBuilder = new JobInfo.Builder(UploadRetrySyncJobId, jobServiceName)
                    .SetRequiredNetworkType(NetworkType.Any)
                    .SetPersisted(true)
                    .SetPeriodic(UploadRetrySyncJobInterval);
            }

            _logger.Info($"Scheduling JobId=[{UploadRetrySyncJobId}] JobService=[{nameof(DataUploadSyncQueueRetryService)}]");

            var result = _jobScheduler.Schedule(jobBuilder.Build());
            if (result != AndroidJobSchedulerResultSuccess)
            {
                _logger.Error($"Failed to schedule JobId=[{UploadRetrySyncJobId}] JobService=[{nameof(DataUploadSyncQueueRetryService)}] result=[{result}]");
            }
        }

        public bool IsDataUploadSyncQueueServicePendingOrActive()
        {
            // Suffix match against the data upload service. DataUploadSyncQueueRetryService does
            // not end with that name, so it is not matched.
            return _jobScheduler.AllPendingJobs.Any(x => x.Service.ClassName.EndsWith(nameof(DataUploadSyncQueueService), StringComparison.InvariantCulture));
        }

        public void DequeueAllJobTasks()
        {
        }

        public void DequeueAllResourceTasks()
        {
        }

        /// <summary>
        /// Draws random IDs until one matches no pending job. A draw that equals one of the four
        /// fixed IDs does not count toward the attempt limit.
        /// </summary>
        private int GenerateScheduledJobId()
        {
            int jobId;
            var attempts = 0;
            var random = new Random();

            do
            {
                // The upper bound is exclusive, so IDs fall in 1 to int.MaxValue - 1. A zero or
                // negative ID is never drawn.
                jobId = random.Next(1, int.MaxValue);

                if (jobId != RefreshUserDataSyncJobId && jobId != JobInstanceUploadRetrySyncJobId && jobId != ResourceUploadRetrySyncJobId && jobId != UploadRetrySyncJobId)
                {
                    // attempts is compared before it is incremented. The draws that count see 0 to
                    // 5 and pass, so the seventh counted draw throws before it is checked against
                    // pending jobs. That happens only after six counted draws all collided with
                    // pending IDs.
                    if (attempts++ > 5)
                    {
                        throw new Cyriro.Mobile.Application.Support.InternalExceptions.WorkfloPlusException("Failed to generate a new ID for JobScheduler.");
                    }
                }
            }
            while (_jobScheduler.AllPendingJobs.Any(x => x.Id == jobId)); 

            return jobId;
        }
    }
}
