/*
 * Fixed values for a name length limit, control opacity, sync-status refresh delay and
 * auto-download size cap.
 */
namespace WorkfloPlus.Core
{
    public class AppConstants
    {
        public const int MaxJobInstanceNameLength = 255;

        public const float ControlsEnabledAlpha = 1f;
        public const float ControlsDisabledAlpha = 0.35f;

        public const int RefreshSyncStatusDelayInMs = 1000;

        public const long AutoDownloadSizeLimitInMb = 100;
    }
}
