/*
 * Fetches a job instance's report from the server as a raw Stream.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace WorkfloPlus.Core.WebApi.Report
{
	public interface IReportWebApi
	{
		Task<GetApiResult<Stream>> GetReportAsync(Guid jobInstanceId, CancellationToken cancellationToken);
	}
}
