/*
 * Downloads a job instance's report PDF into local storage and opens it in the file viewer. Both
 * methods build the same path through _reportFilepath and GetPath(true, ...), so ViewReport finds
 * the file that DownloadReportAsync stored. A download replaces any earlier copy and throws when
 * the web API call fails. Viewing reports the outcome through ViewReportStatus.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Cyriro.Mobile.Application.Support.InternalExceptions;
using Cyriro.Mobile.Application.Support.Logging;
using Cyriro.Mobile.Components.FileViewer;
using Cyriro.Mobile.Components.StorageProvider;
using Cyriro.Mobile.Models.Report;
using WorkfloPlus.Core.WebApi;
using WorkfloPlus.Core.WebApi.Report;

namespace WorkfloPlus.Core.Services
{
    public class ReportService : IReportService
    {
        private const string ReportFolder = "Reports";
        private const string ReportFilename = "Report.pdf";

        /// <summary>
        /// For an id g this gives "Reports/g/Report.pdf", joined with the platform's path
        /// separator, so each job instance has its own folder.
        /// </summary>
        private readonly Func<Guid, string> _reportFilepath = (jobInstanceId) => Path.Combine(ReportFolder, $"{jobInstanceId}", ReportFilename);

        private readonly IStorageProvider<Stream> _storageProvider;
        private readonly IReportWebApi _reportWebApi;
        private readonly IFileViewerComponent _fileViewerComponent;
        private readonly IAppState _appState;

        public ReportService(IStorageProvider<Stream> storageProvider, IReportWebApi reportWebApi, IFileViewerComponent fileViewerComponent, IAppState appState)
        {
            _storageProvider = storageProvider;
            _reportWebApi = reportWebApi;
            _fileViewerComponent = fileViewerComponent;
            _appState = appState;
        }

        public async Task<bool> DownloadReportAsync(Guid jobInstanceId, CancellationToken cancellationToken)
        {
            var result = await _reportWebApi.GetReportAsync(jobInstanceId, cancellationToken);
            // Cancellation is checked again after the request returns, so a cancelled download
            // throws instead of writing the file.
            cancellationToken.ThrowIfCancellationRequested();
            
            if (!result.WasSuccessful)
            {
                throw new WorkfloPlusException($"There was a problem downloading report for job instance: {jobInstanceId}", result.Exception);
            }

            // The downloaded content is disposed once Store has finished with it, whether or not
            // the store succeeds.
            using (result.Result)
            {
                var path = _storageProvider.GetPath(true, _reportFilepath(jobInstanceId));
                if (_storageProvider.CheckFileExists(path))
                {
                    // Any existing report is deleted first, so the stored file is always the
                    // latest download.
                    _storageProvider.DeleteFile(path);
                }
                // Store's own boolean becomes the method's result.
                return _storageProvider.Store(path, result.Result);
            }
        }

        public ViewReportStatus ViewReport(Guid jobInstanceId)
        {
            // The result is Unknown both when no branch changes it and after the file has been
            // opened.
            ViewReportStatus result = ViewReportStatus.Unknown;

            var path = _storageProvider.GetPath(true, _reportFilepath(jobInstanceId));

            if (!_storageProvider.CheckFileExists(path))
            {
                result = ViewReportStatus.NotDownloaded;
            }
            else if (_fileViewerComponent.CanOpen(path))
            {
                // The auto-download and the current sync are cancelled before the viewer opens the
                // file.
                _appState.CancelAutoDownloadOperation();
                _appState.CancelCurrentSyncOperation();
                _fileViewerComponent.Open(path);
            }
            else
            {
                result = ViewReportStatus.CantOpen;
            }

            return result;
        }
    }
}
