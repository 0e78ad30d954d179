using System;
using System.Threading;
using System.Threading.Tasks;
using WorkfloPlus.Core.WebApi;

namespace WorkfloPlus.Core.WebApi.Resource
{
	/// <summary>
	/// Uploads one block of a resource file. bytesFrom and bytesTo locate the block inside
	/// fileBytesTotal. blockNumber and blocksTotal give its position in the upload. Each block
	/// carries its own hash, and every call also sends the whole file's hash and name details.
	/// Sizes are long so files over 2 GB can be described.
	/// </summary>
	public interface IResourceApi
	{
		/// <summary>
		/// Uploads a resource block to the server
		/// </summary>
		/// <param name="resourceId"></param>
		/// <param name="bytesFrom"></param>
		/// <param name="bytesTo"></param>
		/// <param name="blockData"></param>
		/// <param name="blockHash"></param>
		/// <param name="blockNumber"></param>
		/// <param name="blocksTotal"></param>
		/// <param name="fileBytesTotal"></param>
		/// <param name="fileHash"></param>
		/// <param name="fileContentType"></param>
		/// <param name="fileName"></param>
		/// <param name="fileExtension"></param>
		/// <param name="cancellationToken">Cancellation Token</param>
		/// <returns></returns>
		Task<GetApiResult<bool>> UploadResourceBlockAsync(
			Guid resourceId,
			long bytesFrom,
			long bytesTo,
			byte[] blockData,
			string blockHash,
			long blockNumber,
			long blocksTotal,
			long fileBytesTotal,
			string fileHash,
			string fileContentType,
			string fileName,
			string fileExtension,
			CancellationToken cancellationToken);
	}
}
