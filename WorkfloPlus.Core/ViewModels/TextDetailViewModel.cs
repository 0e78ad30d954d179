/*
 * Supplies the TextDetail analytics screen name and passes its services to BaseViewModel, and it
 * keeps no state or behaviour of its own.
 */
using Cyriro.Mobile.Application.Support.Analytics;
using WorkfloPlus.Core.Controllers;

namespace WorkfloPlus.Core.ViewModels
{
    /// <summary>
    /// A long text read page by page.
    /// </summary>
    public class TextDetailViewModel : BaseViewModel
    {
        public override string AnalyticsScreenName => "TextDetail";

        public TextDetailViewModel(IAnalytics analytics, IAutoSignoutController autoSignoutController)
            : base(analytics, autoSignoutController)
        {
        }
    }
}
