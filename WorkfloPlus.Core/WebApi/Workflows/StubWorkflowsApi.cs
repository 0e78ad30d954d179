/*
 * Offline IWorkflowsApi that serves workflows and users from JSON test files under the path
 * provider's location. Each method reads and deserialises a whole file as a list. A missing file
 * is reported as NetworkError, and the cancellation tokens are never checked. Results come back in
 * tasks that are already complete.
 */
namespace WorkfloPlus.Core.WebApi.Workflows
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Cyriro.Mobile.Application.Support.DataConversion;
    using Cyriro.Mobile.Application.Support.PathProvider;
    using Cyriro.Mobile.Components.StorageProvider;
    using WorkfloPlus.Core.WebApi.Workflows.DataContracts;

    public class StubWorkflowsApi : IWorkflowsApi
    {
        /// <summary>
        /// Both the workflow list and the single-version lookup read this one file.
        /// </summary>
        private const string WorkflowFileName = "TestData/Workflow.json";

        private const string UsersFileName = "TestData/Users.json";

        private readonly IStorageProvider<string> _storageProvider;

        private readonly IPathProvider _pathProvider;

        private readonly IDataConverter _dataConverter;

        public StubWorkflowsApi(
            IStorageProvider<string> storageProvider,
            IPathProvider pathProvider,
            IDataConverter dataConverter)
        {
            _storageProvider = storageProvider;
            _pathProvider = pathProvider;
            _dataConverter = dataConverter;
        }

        /// <summary>
        /// Same outcome as ReadTestFile, but with the read done inline.
        /// </summary>
        public Task<GetApiResult<IEnumerable<MyWorkflow>>> GetMyWorkflowsAsync(CancellationToken cancellationToken)
        {
            GetApiResult<IEnumerable<MyWorkflow>> result;
            var filePath = _pathProvider.GetPath(true, WorkflowFileName);
            if (_storageProvider.CheckFileExists(filePath))
            {
                var jsonWorkflowList = _storageProvider.Retrieve(filePath);
                // The file is deserialised as a List and exposed as IEnumerable.
                result = new GetApiResult<IEnumerable<MyWorkflow>>() { Status = ApiResultStatus.Done, Result = _dataConverter.Deserialize<List<MyWorkflow>>(jsonWorkflowList) };
            }
            else
            {
                // No Result is set, so callers get only the error status.
                result = new GetApiResult<IEnumerable<MyWorkflow>> { Status = ApiResultStatus.NetworkError };
            }

            return Task.FromResult(result);
        }

        /// <summary>
        /// The matching entry of the workflow test file; none matching is reported as an invalid
        /// status code, as the server's not-found would be.
        /// </summary>
        public Task<GetApiResult<MyWorkflow>> GetMyWorkflowsForVersionAsync(Guid jobId, Guid versionId, CancellationToken cancellationToken)
        {
            var workflows = ReadTestFile<MyWorkflow>(WorkflowFileName);
            var result = new GetApiResult<MyWorkflow> { Status = workflows == null ? ApiResultStatus.NetworkError : ApiResultStatus.Done };
            if (workflows != null)
            {
                // Both ids must match. An entry with no WorkflowVersion gives a null id here,
                // which never equals versionId, so it is skipped; the first of any duplicates
                // wins.
                result.Result = workflows.FirstOrDefault(x => x.TemplateId == jobId && x.WorkflowVersion?.VersionId == versionId);
                if (result.Result == null)
                {
                    result.Status = ApiResultStatus.InvalidStatusCode;
                }
            }

            return Task.FromResult(result);
        }

        /// <summary>
        /// Every user in the users test file can take any workflow.
        /// </summary>
        public Task<GetApiResult<IList<User>>> GetUsersForWorkflow(Guid jobId, CancellationToken cancellationToken)
        {
            // jobId is not used for filtering.
            var users = ReadTestFile<User>(UsersFileName);
            return Task.FromResult(new GetApiResult<IList<User>>
            {
                Status = users == null ? ApiResultStatus.NetworkError : ApiResultStatus.Done,
                Result = users
            });
        }

        /// <summary>
        /// Null when the file is missing, which the callers report as NetworkError like above.
        /// </summary>
        private List<T> ReadTestFile<T>(string fileName)
        {
            // Uses the same path provider call as the settings stub, so test files must sit under
            // that location.
            var filePath = _pathProvider.GetPath(true, fileName);
            return _storageProvider.CheckFileExists(filePath)
                ? _dataConverter.Deserialize<List<T>>(_storageProvider.Retrieve(filePath))
                : null;
        }
    }
}
