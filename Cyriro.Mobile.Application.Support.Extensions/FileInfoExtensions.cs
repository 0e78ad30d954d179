/*
 * Checks whether a file can be opened exclusively, and blocks until it can or no longer exists.
 */
using System.IO;
using System.Threading;

namespace Cyriro.Mobile.Application.Support.Extensions
{
    public static class FileInfoExtensions
    {
        public static bool IsLocked(this FileInfo fileInfo)
        {
            bool isLocked = false;
            FileStream stream = null;
            try
            {
                // FileShare.None makes this throw IOException while any other handle is open; a
                // missing file throws FileNotFoundException, an IOException, so it also counts as
                // locked.
                stream = fileInfo.Open(FileMode.Open, FileAccess.ReadWrite, FileShare.None);
            }
            catch (IOException)
            {
                isLocked = true;
            }
            finally
            {
                // The probe handle is closed at once so the check itself does not hold the file.
                stream?.Close();
            }
            return isLocked;
        }

        public static void WaitToBeUnlocked(this FileInfo fileInfo)
        {
            // No timeout: this spins while the file exists and stays locked.
            SpinWait.SpinUntil(() => !File.Exists(fileInfo.FullName) || !fileInfo.IsLocked());
        }
    }
}
