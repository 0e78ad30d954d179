/*
 * Passes existence checks, deletes and moves of single files straight through to System.IO.File,
 * adding no checks of its own.
 */
using System.IO;

namespace WorkfloPlus.Core.Services.Support
{
    /// <summary>
    /// IFile over System.IO.File.
    /// </summary>
    public class FileWrapper : IFile
    {
        public bool Exists(string path) => File.Exists(path);

        public void Delete(string path) => File.Delete(path);

        public void Move(string sourceFileName, string destFileName) => File.Move(sourceFileName, destFileName);
    }
}
