/*
 * Server-wide settings payload that groups flags and requirement levels with nested auto-download,
 * report and remote expert settings.
 */
namespace WorkfloPlus.Core.WebApi.Settings.DataContracts
{
    public class ServerSettingsModel
    {
        public bool StoreDBOnExternalStorage { get; set; }

        public RequirementLevel GoBackReason { get; set; }

        public AutoDownload AutoDownload { get; set; }

        public bool CheckDeviceTime { get; set; }

        public bool PermanentDataEdit { get; set; }

        public ReportSettings Reports { get; set; }

        public string DefaultTimezone { get; set; }

        /// <summary>
        /// This is nullable, so a payload without a sign-out value can be told apart from one that
        /// sets zero.
        /// </summary>
        public int? AutoDeviceSignOut { get; set; }

        public bool EnableJobNaming { get; set; }

        public bool DisableJobRestart { get; set; }

        public bool RequiresAbandonReason { get; set; }

        public bool IntranetMode { get; set; }

        public RemoteExpertModel RemoteExpertSolution { get; set; }
    }
}
