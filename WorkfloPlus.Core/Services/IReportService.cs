/*
 * Downloads a report for a job instance asynchronously and views one synchronously, the view
 * reporting a ViewReportStatus.
 */
using Cyriro.Mobile.Models.Report;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace WorkfloPlus.Core.Services
{
    public interface IReportService
    {
        Task<bool> DownloadReportAsync(Guid jobInstanceId, CancellationToken cancellationToken);

        ViewReportStatus ViewReport(Guid jobInstanceId);
    }
}
