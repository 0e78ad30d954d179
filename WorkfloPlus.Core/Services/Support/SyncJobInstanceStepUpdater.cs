/*
 * Applies one synced step from the server inside the caller's data store transaction, and every
 * repository and resource call here is handed that same transaction. UpdateJobInstanceStep looks
 * up the step by id and stores or updates it. It then passes the child list to UpdateChildSteps,
 * which looks up every child before writing new and newer ones in two batches. Last, it gathers
 * the resource ids of the step and its children and hands each valid one to the resource updater.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyriro.Mobile.Application.Support.Logging;
using Cyriro.Mobile.Components.Data;
using Cyriro.Mobile.Models.Steps;
using WorkfloPlus.Core.Repositories;

namespace WorkfloPlus.Core.Services.Support
{
    /// <summary>
    /// Stores a synced step that is new on the device and replaces a local one only when the server
    /// copy is newer; the same rule applies to its child steps. The resources of the step and its
    /// children are recorded either way.
    /// </summary>
    public class SyncJobInstanceStepUpdater : ISyncJobInstanceStepUpdater
    {
        private readonly IJobInstanceStepRepository _jobInstanceStepRepository;
        private readonly IChildStepRepository _childStepRepository;
        private readonly ISyncResourceUpdater _syncResourceUpdater;
        private readonly ILogger _logger;

        public SyncJobInstanceStepUpdater(
            IJobInstanceStepRepository jobInstanceStepRepository,
            IChildStepRepository childStepRepository,
            ISyncResourceUpdater syncResourceUpdater,
            ILogger logger)
        {
            _jobInstanceStepRepository = jobInstanceStepRepository;
            _childStepRepository = childStepRepository;
            _syncResourceUpdater = syncResourceUpdater;
            _logger = logger;
        }

        /// <summary>
        /// A null model returns without touching anything. A step whose local copy is as new or
        /// newer is left as it is, but its children and resources are still processed.
        /// </summary>
        public void UpdateJobInstanceStep(JobInstanceStepModel jobInstanceStepModel, IDataStoreTransaction transaction)
        {
            if (jobInstanceStepModel == null)
            {
                return;
            }

            var currentStep = _jobInstanceStepRepository.GetJobInstanceStepByJobInstanceStepId(jobInstanceStepModel.JobInstanceStepId, transaction);
            if (currentStep == null)
            {
                _logger.Info($"Adding JobInstanceStepId=[{jobInstanceStepModel.JobInstanceStepId}] for JobInstanceId=[{jobInstanceStepModel.JobInstanceId}] - Does not exist locally");
                _jobInstanceStepRepository.Store(jobInstanceStepModel, transaction);
            }
            else if (currentStep.Updated < jobInstanceStepModel.Updated)
            {
                // The comparison is strict, so equal dates keep the local copy: local 10:00
                // against server 10:00 writes nothing.
                _logger.Info($"Updating JobInstanceStepId=[{jobInstanceStepModel.JobInstanceStepId}] - Server updated date is greater than local");
                _jobInstanceStepRepository.Update(jobInstanceStepModel, transaction);
            }

            // Runs whether or not the parent step was written, since each child carries its own
            // date.
            UpdateChildSteps(jobInstanceStepModel.ChildStepModels, transaction);

            // Null id lists, or a null child list, count as empty. Children skipped for an empty
            // id still give their ids here. For example, step ["a","b"] with child ["b"] gives a,
            // b, b, and Distinct below records b once.
            var resourceIds = (jobInstanceStepModel.ValueResourceIds ?? Enumerable.Empty<string>())
                .Concat(jobInstanceStepModel.ChildStepModels?.SelectMany(c => c.ValueResourceIds ?? Enumerable.Empty<string>()) ?? Enumerable.Empty<string>());
            foreach (var resourceIdText in resourceIds.Distinct())
            {
                // Text that does not parse and Guid.Empty are both skipped with a warning. Every
                // resource is recorded against the parent step model, including ids that came from
                // a child.
                if (Guid.TryParse(resourceIdText, out var resourceId) && resourceId != Guid.Empty)
                {
                    _syncResourceUpdater.CreateOrUpdateResource(jobInstanceStepModel, resourceId, transaction);
                }
                else
                {
                    _logger.Warn($"Skipping invalid ResourceId=[{resourceIdText}] on JobInstanceStepId=[{jobInstanceStepModel.JobInstanceStepId}]");
                }
            }
        }

        /// <summary>
        /// Children that are as new or newer locally are dropped silently. A null or empty list
        /// returns before any lookup.
        /// </summary>
        private void UpdateChildSteps(IList<ChildStepModel> childSteps, IDataStoreTransaction transaction)
        {
            if (childSteps == null || childSteps.Count == 0)
            {
                return;
            }

            // All lookups run before any write. A child id listed twice therefore looks new both
            // times and lands in the same batch twice.
            var newChildSteps = new List<ChildStepModel>();
            var updatedChildSteps = new List<ChildStepModel>();
            foreach (var childStep in childSteps)
            {
                // The repository rejects an empty id, which would roll back the caller's whole
                // transaction, so such a child is left out.
                if (childStep.ChildStepId == Guid.Empty)
                {
                    _logger.Warn($"Skipping child step without id on JobInstanceStepId=[{childStep.JobInstanceStepId}]");
                    continue;
                }

                var currentChildStep = _childStepRepository.GetChildStepByChildStepId(childStep.ChildStepId, transaction);
                if (currentChildStep == null)
                {
                    newChildSteps.Add(childStep);
                }
                else if (currentChildStep.Updated < childStep.Updated)
                {
                    updatedChildSteps.Add(childStep);
                }
            }

            // The guards keep an empty batch from being sent to the repository.
            if (newChildSteps.Count > 0)
            {
                _childStepRepository.StoreAll(newChildSteps, transaction);
            }

            if (updatedChildSteps.Count > 0)
            {
                _childStepRepository.UpdateAll(updatedChildSteps, transaction);
            }
        }
    }
}
