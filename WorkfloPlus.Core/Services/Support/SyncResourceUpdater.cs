/*
 * Records a step's resource in the local store, along with whether its file is already on the
 * device. The caller supplies the step, the resource id and an open transaction. The record is
 * written with CreateOrUpdate inside that transaction.
 */
using System;
using Cyriro.Mobile.Application.Support.Logging;
using Cyriro.Mobile.Components.Data;
using Cyriro.Mobile.Models.Resource;
using Cyriro.Mobile.Models.Steps;
using WorkfloPlus.Core.Repositories;

namespace WorkfloPlus.Core.Services.Support
{
    public class SyncResourceUpdater : ISyncResourceUpdater
    {
        private readonly IResourceLocator _resourceLocator;
        private readonly IResourceRepository _resourceRepository;
        private readonly ILogger _logger;

        public SyncResourceUpdater(
            IResourceLocator resourceLocator, 
            IResourceRepository resourceRepository,
            ILogger logger)
        {
            _resourceLocator = resourceLocator;
            _resourceRepository = resourceRepository;
            _logger = logger;
        }
        
        public void CreateOrUpdateResource(JobInstanceStepModel jobInstanceStepModel, Guid resourceId, IDataStoreTransaction transaction)
        {
            // The step's JobInstanceStepId is stored as UniqueStepId, which ties the resource to
            // both the job instance and the step.
            var resourceModel = new ResourceModel()
            {
                JobInstanceId = jobInstanceStepModel.JobInstanceId,
                UniqueStepId = jobInstanceStepModel.JobInstanceStepId,
                ResourceId = resourceId
            };

            // Status reflects the file at the time of the call. A resource whose file the locator
            // finds is AvailableInDevice, and any other is NotInDevice.
            resourceModel.ResourceStatus = _resourceLocator.IsResourceFileAvailable(resourceId)
                ? ResourceStatus.AvailableInDevice
                : ResourceStatus.NotInDevice;

            _logger.Info($"Storing ResourceId=[{resourceModel.ResourceId}] ResourceStatus=[{resourceModel.ResourceStatus}] for JobInstanceId=[{resourceModel.JobInstanceId}] JobInstanceStepId=[{resourceModel.UniqueStepId}]");
            _resourceRepository.CreateOrUpdate(resourceModel, transaction);
        }
    }
}
