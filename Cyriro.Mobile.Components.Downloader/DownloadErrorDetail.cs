/*
 * String codes naming why a download failed, covering file, storage, resume, redirect and HTTP
 * problems. Being const, each value is copied into calling assemblies at compile time, so changing
 * one needs those rebuilt.
 */
namespace Cyriro.Mobile.Components.Downloader
{
    public class DownloadErrorDetail
    {
        public const string Unknown = "ERROR_UNKNOWN";
        public const string FileError = "FILE_ERROR";
        public const string CannotResume = "CANNOT_RESUME";
        public const string HttpDataError = "HTTP_DATA_ERROR";
        public const string DeviceNotFound = "EXTERNAL_STORAGE_DEVICE_NOT_FOUND";
        public const string TooManyRedirects = "TOO_MANY_REDIRECTS";
        public const string FileAlreadyExists = "FILE_ALREADY_EXISTS";
        public const string InsufficientSpace = "INSUFFICIENT_SPACE";
        public const string UnhandledHttpCode = "UNHANDLED_HTTP_CODE";
    }
}
