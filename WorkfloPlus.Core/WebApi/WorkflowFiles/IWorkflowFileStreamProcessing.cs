/*
 * Consumes a workflow file response stream for one job version; totalSize is nullable, so a caller
 * may pass no size.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace WorkfloPlus.Core.WebApi.WorkflowFiles
{
	public interface IWorkflowFileStreamProcessing
	{
		Task ProcessStream(Stream responseStream, CancellationToken token, Guid jobId, Guid versionId, int? totalSize);
	}
}
