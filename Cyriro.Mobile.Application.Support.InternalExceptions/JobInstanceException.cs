/*
 * Exception tied to a job instance: it holds the instance model and prefixes Message with that
 * instance's ids and status.
 */
using System;
using Cyriro.Mobile.Models.Job;

namespace Cyriro.Mobile.Application.Support.InternalExceptions
{
    public class JobInstanceException : Exception
    {
        private readonly JobInstanceModel _jobInstance;

        /// <summary>
        /// With no model given, both ids fall back to Guid.Empty and the status falls back to
        /// NotStarted.
        /// </summary>
        public Guid JobInstanceId => _jobInstance?.JobInstanceId ?? Guid.Empty;
        public Guid JobId => _jobInstance?.JobId ?? Guid.Empty;
        public JobInstanceStatus JobInstanceStatus => _jobInstance?.Status ?? JobInstanceStatus.NotStarted;

        /// <summary>
        /// The constructor's message text follows the colon, after the instance details.
        /// </summary>
        public override string Message => $"JobInstanceId=[{JobInstanceId}] JobId=[{JobId}] " +
                                          $"Status=[{JobInstanceStatus}] : {base.Message}";

        public JobInstanceException(string message, JobInstanceModel jobInstance, Exception innerException = null)
            : base(message, innerException)
        {
            _jobInstance = jobInstance;
        }
    }
}
