/*
 * Processes the HttpResponseMessage of a workflow file download for one job id and version id,
 * under a cancellation token.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace WorkfloPlus.Core.WebApi.WorkflowFiles
{
	public interface IHttpResponseStreamMessageProcessor
	{
		Task ProcessFileDownloadResponseAsync(
			HttpResponseMessage httpResponseMessage,
			CancellationToken token,
			Guid jobId,
			Guid versionId);
	}
}
