/*
 * Declares storage of workflow resource files: saving takes a file name and a stream, while lookup
 * and deletion go by resource Guid.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace WorkfloPlus.Core.Controllers
{
	/// <summary>
	/// Interface for managing workflow resources
	/// </summary>
	public interface IResourceController
	{
		string GetResourcesFolderPath();

		Task<bool> SaveResourceStreamAsync(string filename, Stream stream, CancellationToken cancellationToken);

		string GetResourcePathIfExists(Guid resourceId);

		void DeleteResourceIfExists(Guid resourceId);
	}
}
