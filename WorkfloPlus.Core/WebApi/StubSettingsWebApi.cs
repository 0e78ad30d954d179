/*
 * Offline ISettingsWebApi that reads settings JSON from a TestData file under the path provider's
 * location and deserialises it, instead of calling a server.
 */
namespace WorkfloPlus.Core.WebApi
{
    using System.Threading;
    using System.Threading.Tasks;
    using Cyriro.Mobile.Application.Support.DataConversion;
    using Cyriro.Mobile.Application.Support.PathProvider;
    using Cyriro.Mobile.Components.StorageProvider;
    using WorkfloPlus.Core.WebApi.Settings;
    using WorkfloPlus.Core.WebApi.Settings.DataContracts;

    public class StubSettingsWebApi : ISettingsWebApi
    {
        private readonly IStorageProvider<string> _storageProvider;

        private readonly IPathProvider _pathProvider;

        private readonly IDataConverter _dataConverter;

        private const string SettingsFileName = "TestData/Settings.json";

        public StubSettingsWebApi(IStorageProvider<string> storageProvider, IPathProvider pathProvider, IDataConverter dataConverter)
        {
            _storageProvider = storageProvider;
            _pathProvider = pathProvider;
            _dataConverter = dataConverter;
        }

        public Task<GetApiResult<ServerSettingsModel>> GetSettingsFromServerAsync(CancellationToken cancellationToken)
        {
            // The path comes from the path provider, and the same relative TestData path is used
            // on every call.
            var filePath = _pathProvider.GetPath(true, SettingsFileName);
            // If the file is absent, this empty text goes to the converter in place of file
            // content.
            var jsonSettings = string.Empty;
            if (_storageProvider.CheckFileExists(filePath))
            {
                jsonSettings = _storageProvider.Retrieve(filePath);
            }
            // Status is Done whether or not the file was found, unlike StubWorkflowsApi, which
            // reports NetworkError. The token is never checked, and the task is already complete
            // when returned.
            return Task.FromResult(new GetApiResult<ServerSettingsModel>() { Status = ApiResultStatus.Done, Result = _dataConverter.Deserialize <ServerSettingsModel>(jsonSettings) });
        }
    }
}
