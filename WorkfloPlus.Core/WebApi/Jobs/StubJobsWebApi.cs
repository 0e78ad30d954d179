/*
 * Implements IJobsWebApi with no network calls. GetMyJobs reads a JSON document from local storage
 * and deserializes it as a complete GetApiResult. AssignJob and GetMySuggestedJobs throw
 * NotSupportedException. The base class is constructed with the usual HTTP dependencies, but this
 * class calls none of its helpers.
 */
using Cyriro.Mobile.Application.Support.DataConversion;
using Cyriro.Mobile.Application.Support.Logging;
using Cyriro.Mobile.Application.Support.Messenger;
using Cyriro.Mobile.Application.Support.PathProvider;
using Cyriro.Mobile.Components.StorageProvider;
using Cyriro.Mobile.Models;
using Cyriro.Mobile.Services.Support.Http.Request;
using Cyriro.Mobile.Services.Support.Http.Response;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using WorkfloPlus.Core.WebApi.WorkflowFiles;
using WorkfloPlus.Core.WebApi.Jobs.DataContracts;

namespace WorkfloPlus.Core.WebApi.Jobs
{
    public class StubJobsWebApi : BaseWebApi, IJobsWebApi
    {
        /// <summary>
        /// A relative path that is resolved through the path provider before use.
        /// </summary>
        private const string JobFileName = "TestData/Job.json";

        private readonly IStorageProvider<string> _storageProvider;
        private readonly IPathProvider _pathProvider;
        private readonly IDataConverter _dataConverter;

        public StubJobsWebApi(IHttpRequestBuilder httpRequestBuilder,
            IHttpResponseMessageProcessor httpResponseMessageProcessor,
            IAuthenticatedApiRequestHandler authenticatedApiRequestHandler,
            IAppState appState,
            ILogger logger,
            IHttpResponseStreamMessageProcessor httpResponseStreamMessageProcessor,
            IStorageProvider<string> storageProvider,
            IPathProvider pathProvider,
            IDataConverter dataConverter,
            IEventMessenger eventMessenger) : base(httpRequestBuilder, httpResponseMessageProcessor,
                authenticatedApiRequestHandler, appState, logger, httpResponseStreamMessageProcessor, eventMessenger)
        {
            _storageProvider = storageProvider;
            _pathProvider = pathProvider;
            _dataConverter = dataConverter;
        }

        /// <inheritdoc />
        public Task<ApiResult> AssignJob(Guid jobInstanceId, string userId, CancellationToken cancellationToken)
        {
            // Thrown directly, not as a faulted task, so callers get the exception at call time
            // instead of when awaiting.
            throw new NotSupportedException();
        }

        public Task<GetApiResult<IEnumerable<JobModel>>> GetMyJobs(CancellationToken cancellationToken)
        {
            var jobFilePath = _pathProvider.GetPath(true, JobFileName);
            // When the file is absent, this empty string is passed to the converter unchanged;
            // what that yields depends on IDataConverter.
            var serializedDocument = string.Empty;
            if (_storageProvider.CheckFileExists(jobFilePath))
            {
                serializedDocument = _storageProvider.Retrieve(jobFilePath);
            }
            // The file must hold the whole result envelope, including its status, not just a bare
            // array of jobs.
            var jobDocument = _dataConverter.Deserialize<GetApiResult<IEnumerable<JobModel>>>(serializedDocument);
            // Storage read and deserialization both run on the calling thread before the completed
            // task is returned, and the cancellation token is never checked.
            return Task.FromResult(jobDocument);
        }

        public Task<GetApiResult<IEnumerable<JobSuggestionModel>>> GetMySuggestedJobs(CancellationToken cancellationToken)
        {
            throw new NotSupportedException();
        }
    }
}
