/*
 * Report settings, holding only the name of the default report.
 */
namespace WorkfloPlus.Core.WebApi.Settings.DataContracts
{
    public class ReportSettings
    {
        public string DefaultReport { get; set; }
    }
}
