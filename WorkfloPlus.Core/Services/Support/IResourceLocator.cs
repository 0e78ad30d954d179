/*
 * Gives the resources folder path and, for each resource id, whether its file is available and
 * where it is.
 */
using System;

namespace WorkfloPlus.Core.Services.Support
{
	public interface IResourceLocator
	{
		string GetResourcesFolderPath();

		bool IsResourceFileAvailable(Guid resourceId);

		string GetResourceFilePath(Guid resourceId);
	}
}
