using Android.Views;
using Android.Webkit;

namespace WorkfloPlus.Realwear.Fragments.ControlFragments
{
    /// <summary>
    /// Shows the WebView once its content has loaded; the view is set to Gone before LoadData.
    /// </summary>
    public class VisibleOnFinishWebViewClient : WebViewClient
    {
        public override void OnPageFinished(WebView view, string url)
        {
            base.OnPageFinished(view, url);
            view.Visibility = ViewStates.Visible;
        }
    }
}
