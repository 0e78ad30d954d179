using Cyriro.Mobile.Application.Support.Analytics;
using WorkfloPlus.Core.Controllers;

namespace WorkfloPlus.Core.ViewModels
{
    /// <summary>
    /// A long text read page by page: the title, heading and body its navigation carries.
    /// </summary>
    public class TextDetailViewModel : BaseViewModel
    {
        public override string AnalyticsScreenName => "TextDetail";

        public string TitleText { get; set; }
        public string HeadingText { get; set; }
        public string BodyText { get; set; }

        public TextDetailViewModel(IAnalytics analytics, IAutoSignoutController autoSignoutController)
            : base(analytics, autoSignoutController)
        {
        }
    }
}
