/*
 * Wraps file system calls behind an interface: an existence check, delete and move.
 */
namespace WorkfloPlus.Core.Services.Support
{
	public interface IFile
	{
		bool Exists(string path);

		void Delete(string path);

		void Move(string sourceFileName, string destFileName);
	}
}
