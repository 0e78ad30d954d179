using System.IO;
using System.Linq;

namespace WorkfloPlus.Core.ViewModels.Support
{
    /// <summary>
    /// Treats the device as rooted when a su binary or a superuser app is present in one of the
    /// places rooting tools install them.
    /// </summary>
    public class RootDetector : IRootDetector
    {
        private static readonly string[] RootIndicatorPaths =
        {
            "/system/bin/su", "/system/xbin/su", "/sbin/su", "/su/bin/su", "/system/sd/xbin/su",
            "/system/bin/failsafe/su", "/data/local/su", "/data/local/bin/su", "/data/local/xbin/su",
            "/system/app/Superuser.apk", "/system/app/SuperSU.apk", "/system/xbin/daemonsu"
        };

        public bool IsDeviceRooted => RootIndicatorPaths.Any(File.Exists);
    }
}
