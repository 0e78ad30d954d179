namespace WorkfloPlus.Core.WebApi.Workflows
{
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;
    using Cyriro.Mobile.Application.Support.DataConversion;
    using Cyriro.Mobile.Application.Support.PathProvider;
    using Cyriro.Mobile.Components.StorageProvider;
    using WorkfloPlus.Core.WebApi.Workflows.DataContracts;

    /// <summary>
    /// Serves the assigned workflow list from a bundled test file instead of the server.
    /// </summary>
    public class StubWorkflowsApi : IWorkflowsApi
    {
        private const string WorkflowFileName = "TestData/Workflow.json";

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

        public Task<GetApiResult<IEnumerable<MyWorkflow>>> GetMyWorkflowsAsync(CancellationToken cancellationToken)
        {
            GetApiResult<IEnumerable<MyWorkflow>> result;
            var filePath = _pathProvider.GetPath(true, WorkflowFileName);
            // Unlike the settings stub, a missing test file is reported as NetworkError, so
            // callers follow the same branch as an offline device.
            if (_storageProvider.CheckFileExists(filePath))
            {
                var jsonWorkflowList = _storageProvider.Retrieve(filePath);
                // The file holds a JSON array, so it is read as a list and returned through the
                // IEnumerable result type.
                result = new GetApiResult<IEnumerable<MyWorkflow>>() { Status = ApiResultStatus.Done, Result = _dataConverter.Deserialize<List<MyWorkflow>>(jsonWorkflowList) };
            }
            else
            {
                result = new GetApiResult<IEnumerable<MyWorkflow>> { Status = ApiResultStatus.NetworkError };
            }

            return Task.FromResult(result);
        }
    }
}
