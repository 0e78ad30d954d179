using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Views.Accessibility;
using Android.Widget;
using Android.Webkit;
using AndroidX.AppCompat.Widget;
using AndroidX.AppCompat.App;
using System.Linq;
using WorkfloPlus.Core.LocalizationStrings.Generic;
using WorkfloPlus.Core.ViewModels;
using WorkfloPlus.Realwear.Activities.Navigation;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using Cyriro.Mobile.Presentation.RealWear.Controls.NavigationBar;
using static Cyriro.Mobile.Presentation.RealWear.Controls.NavigationBar.NavigationBarControl;
using WorkfloPlus.Realwear.Fragments.ControlFragments;
using Cyriro.Mobile.Application.Support.Configuration;

namespace WorkfloPlus.Realwear.Activities
{
    /// <summary>
    /// Shows a titled item either as an HTML page in a web view or as plain text paginated to the
    /// label height. It listens for global layout so pagination can use measured sizes.
    /// </summary>
    [Activity(Theme = "@style/AppTheme")]
    public class TextDetailActivity : BaseActivity<TextDetailViewModel>, ViewTreeObserver.IOnGlobalLayoutListener
    {
        //scroll value and ellipsis constants
        private const string Ellipsis = "...";
        /// <summary>
        /// Pixels moved by each Page Up or Page Down press in the web view.
        /// </summary>
        private const int scrollAmount = 240;

        //intent navigation strings
        private string _titleText;
        private string _headingText;
        private string _bodyText;

        //number of pages for pagination
        private int _numPages;
        //current array of text page index
        private int _currentPageIndex;
        //the build text to display for pagination
        private IList<string> _pageText;

        //labels for UI
        private TextView _labelHeading;
        private TextView _labelPageText;

        //web view for html
        private WebView _webview;

        //navigation bar
        private NavigationBarControl _bottomNavigation;

        //the separate paging control buttons
        private Button _buttonPageUp;
        private Button _buttonPageDown;
        private Button _buttonPageTop;
        private Button _buttonPageBottom;

        /// <summary>
        /// Intent parameters are extracted before any view is filled, because the heading, title
        /// and body all come from them.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            //set the layout resource for this activity
            SetContentView(Resource.Layout.ActivityTextDetail);

            //use the navigation base class to extract parameters
            TextDetailActivityNavigation.ExtractParametersFromNavigationIntent(Intent, out _titleText, out _headingText, out _bodyText);

            //fetch the UI elements
            _labelHeading = FindViewById<TextView>(Resource.Id.labelHeading);
            _labelPageText = FindViewById<TextView>(Resource.Id.labelPageText);
            _webview = FindViewById<WebView>(Resource.Id.webView);
            _bottomNavigation = FindViewById<NavigationBarControl>(Resource.Id.bottomNavigation);
            _buttonPageUp = FindViewById<Button>(Resource.Id.buttonPageUp);
            _buttonPageDown = FindViewById<Button>(Resource.Id.buttonPageDown);
            _buttonPageTop = FindViewById<Button>(Resource.Id.buttonPageTop);
            _buttonPageBottom = FindViewById<Button>(Resource.Id.buttonPageBottom);

            //set the text for the buttons
            SetButtonText();

            //initial action on toolbar
            SetupToolbar();

            //set text and setup on layout load
            _labelHeading.Text = _headingText;
            // MeasuredHeight and LineHeight are not usable until the label has been laid out, so
            // pagination waits for the first global layout instead of running here.
            _labelPageText.ViewTreeObserver.AddOnGlobalLayoutListener(this);
        }

        protected override void OnStart()
        {
            base.OnStart();
            // The navigation bar is started and stopped together with the activity, and its
            // handler is attached and detached in the same pair of callbacks.
            _bottomNavigation.OnStart();
            // All handlers are attached in OnStart and detached in OnStop, so a restart does not
            // subscribe twice.
            _bottomNavigation.OnNavigation += BottomNavigation_OnNavigation;
            _buttonPageUp.Click += _buttonPageUp_Click;
            _buttonPageDown.Click += _buttonPageDown_Click;
            _buttonPageTop.Click += _buttonPageTop_Click;
            _buttonPageBottom.Click += _buttonPageBottom_Click;
            _webview.ScrollChange += _webview_ScrollChange;
        }

        protected override void OnStop()
        {
            base.OnStop();
            _bottomNavigation.OnStop();
            _bottomNavigation.OnNavigation -= BottomNavigation_OnNavigation;
            _buttonPageUp.Click -= _buttonPageUp_Click;
            _buttonPageDown.Click -= _buttonPageDown_Click;
            _buttonPageTop.Click -= _buttonPageTop_Click;
            _buttonPageBottom.Click -= _buttonPageBottom_Click;
        }

        protected override void OnResume()
        {
            base.OnResume();

            //set help based on status
            SetHelp();
        }

        public void OnGlobalLayout()
        {
            // Remove the listener before paginating, because PrepareText sets the label text many
            // times and each change would otherwise trigger another layout pass and another
            // pagination.
            _labelPageText.ViewTreeObserver.RemoveOnGlobalLayoutListener(this);
            if (!SetWebview())
            {
                PrepareText();
            }
        }

        private void SetButtonText()
        {
            _buttonPageUp.Text = GenericStrings.PageUp;
            _buttonPageDown.Text = GenericStrings.PageDown;
            _buttonPageTop.Text = GenericStrings.PageTop;
            _buttonPageBottom.Text = GenericStrings.PageBottom;
        }

        private void SetHelp()
        {
            // Navigate back is always offered; the paging and navigation bar commands are added
            // after it.
            List<string> helpCommands = new List<string>
            {
                GenericStrings.NavigateBack
            };

            //we only show these commands if the web view is visible
            //otherwise the paging buttons have nothing to scroll
            if (_webview.Visibility == ViewStates.Visible)
            {
                helpCommands.AddRange(new string[] {
                    GenericStrings.PageUp,
                    GenericStrings.PageDown,
                    GenericStrings.PageTop,
                    GenericStrings.PageBottom
                });
            }

            // The navigation bar's own commands go last, after the web view paging commands.
            IEnumerable<string> helpCommandsForNavBarControl = _bottomNavigation.GetHelpCommandForNavigationBarControl();
            helpCommands.AddRange(helpCommandsForNavBarControl);
            SetHelpCommands(helpCommands);
        }

        private void SetupToolbar()
        {
            //N.B. For realwear, we have to get the toolbar end to end
            //extract all of the controls for setup
            View toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);
            TextView toolbarTitle = toolbar.FindViewById<TextView>(Resource.Id.textViewTitle);
            TextView toolbarLeftText = toolbar.FindViewById<TextView>(Resource.Id.textViewLeft);
            TextView toolbarRightText = toolbar.FindViewById<TextView>(Resource.Id.textViewRight);

            //set the respective text to each side
            toolbarRightText.Text = GenericStrings.ShowHelp;
            toolbarLeftText.Text = GenericStrings.NavigateBack;
            toolbarTitle.Text = _titleText;
        }

        /// <summary>
        /// e.PageNumber is 1-based, so page 3 maps to index 2.
        /// </summary>
        private void BottomNavigation_OnNavigation(object sender, NavigationBarEventArgs e)
        {
            //to ensure equipment awake at all times
            OnUserInteraction();

            //put the page index to one less (as pages start at 1)
            _currentPageIndex = e.PageNumber - 1;

            //update the text
            SetTextForCurrentPage();

            //update the help help button call
            SetHelp();
        }

        /// <summary>
        /// Splits _bodyText into pages that fit the label by repeatedly showing the remaining text
        /// and reading where the layout ellipsizes its last line. Every page except the last ends
        /// with "..." and every page after the first starts with "... ". A page break is found only
        /// when the layout reports ellipsis on its final line.
        /// </summary>
        private void PrepareText()
        {
            //given the rendered page from the onglobal layout call
            //we parse the html body text and extract the text
            //and build it into a page break actual text array to use
            //for the label text, using ellipsis
            string remainingRawText = _bodyText;

            //get the actual pixel size for the page
            int measuredLabelHeightPx = _labelPageText.MeasuredHeight;

            //get the pixel height of each line
            int measuredLineHeightPx = _labelPageText.LineHeight;

            //work out the number of lines able to be displayed based on the page text
            int measuredMaxLabelLines = measuredLabelHeightPx / measuredLineHeightPx;

            //set the number of pages to at least one
            _numPages = 1;

            //set the lines to exact page fit size
            _labelPageText.SetMaxLines(measuredMaxLabelLines);

            //create a new page text holder
            _pageText = new List<string>();

            //while we have raw text that hasn't been processed
            while (remainingRawText.Length > 0)
            {
                //set the label text to the entire string (cut down in the loop below)
                _labelPageText.Text = remainingRawText;

                //if the layout is null, pre-draw before we attempt to fetch data from it
                //a case required when remaining text is really short, hence layout doesnt get built
                if (_labelPageText.Layout == null)
                {
                    _labelPageText.OnPreDraw();
                }

                //loop through each rendered page line, for the pages we get left behind
                //we want to add new pages, it does not matter the order is forward due to how we extract the text
                for (int index = 0; index < _labelPageText.Layout.LineCount; index++)
                {
                    //fetch the line starting from the index
                    int startLineIndex = _labelPageText.Layout.GetLineStart(index);

                    //if the index is the last in the range, we want to discover if it has ellipsis
                    //if not, we just add what we have and we are finished
                    if (index == _labelPageText.Layout.LineCount - 1)
                    {
                        //if we have ellipsis present
                        if (_labelPageText.Layout.GetEllipsisCount(index) > 0)
                        {
                            //fetch the ellipsis start
                            int ellipsisStart = _labelPageText.Layout.GetEllipsisStart(index);

                            //then calculate the position in the overall text whereby the ellipsis appear
                            int ellipsisPos = startLineIndex + ellipsisStart;

                            //we then extract the page of actual text (without ellipsis), but just to the last space
                            //so it lines up with the next page ellipsis set (or continues under)
                            //so we extract the line and then remove the characters until the space
                            //what we are left with now is the raw text without the ... (as ellipsis does not contain it)
                            //the next page will contain it working back from the render of ellipsis
                            string pageTextToAdd = remainingRawText.Substring(0, ellipsisPos);
                            // Cut back to just after the last space so no word is split across
                            // pages. For example, with ellipsisPos 40 and the last space at 35,
                            // the page is the first 36 characters plus "...", and the next page
                            // resumes at index 36. When no space lies past the leading "... ",
                            // the long token is split at the ellipsis position instead.
                            int cutLength = pageTextToAdd.LastIndexOf(" ", System.StringComparison.InvariantCulture) + 1;
                            int prefixLength = _numPages > 1 ? Ellipsis.Length + 1 : 0;
                            if (cutLength <= prefixLength)
                            {
                                cutLength = ellipsisPos;
                            }
                            pageTextToAdd = pageTextToAdd.Substring(0, cutLength) + Ellipsis;

                            //add the page as a string to the page container
                            _pageText.Add(pageTextToAdd);

                            //cut the remaining text (less the ellipsis, which is not factored into the layout)
                            //upon the next load
                            remainingRawText = remainingRawText.Substring(pageTextToAdd.Length - Ellipsis.Length);

                            //if we still have text, we can start adding paging onward
                            if (!string.IsNullOrWhiteSpace(remainingRawText))
                            {
                                //update the cut text to have the preceeding ellipis (three dots) to indicate new text

                                remainingRawText = Ellipsis + " " + remainingRawText;
                                //increment the number of pages
                                _numPages++;
                            }
                        }
                        else
                        {
                            //add the page as a string to the page container
                            _pageText.Add(remainingRawText);

                            //there are no more ellipsis, meaning the page finished, so remove all
                            remainingRawText = string.Empty;
                        }
                    }
                }
            }

            //set the number of pages into the pagination control
            _bottomNavigation.NumPages = _numPages;

            //setup the text display for navigation
            SetTextForCurrentPage();

            //set the help text as text has now been rendered
            SetHelp();
        }

        /// <summary>
        /// Requires PrepareText to have filled _pageText, with _currentPageIndex in the range 0 to
        /// _numPages - 1.
        /// </summary>
        private void SetTextForCurrentPage()
        {
            //setup to display this string index after user navigation done confirmed
            _labelPageText.Text = (_pageText[_currentPageIndex]);

            //update the page number but it is one off the index cos we start at page 1
            _bottomNavigation.CurrentPageNumber = _currentPageIndex + 1;
        }

        private bool SetWebview()
        {
            //only html documents are shown in the web view
            bool isHtmlUIVisible = false;

            Regex rx = new Regex("(</?([^>/]*)/?>)");
            bool containsHtmlTags = rx.Matches(_bodyText).Any();

            // Both checks must pass. The regex accepts any tag, such as <b>, but the web view is
            // used only when the literal lowercase "<html>" is present. Contains is
            // case-sensitive, so "<HTML>" falls through to plain-text paging.
            if (containsHtmlTags && _bodyText.Contains("<html>"))
            {
                // Assumes the colour resource reads as "#AARRGGBB". Substring(3) drops the "#" and
                // the alpha pair, so "#FF202020" becomes "#202020".
                string backgroundColor = "#" + Resources.GetString(Resource.Color.detail_background_color).Substring(3);
                float textSizePx = Resources.GetDimension(Resource.Dimension.text_size_very_large);
                float fontScale = Resources.Configuration.FontScale;
                _webview.SetBackgroundColor(Android.Graphics.Color.ParseColor(backgroundColor));
                // The web view stays hidden while its colour, scrollbars, client and font are
                // configured.
                _webview.Visibility = ViewStates.Gone;
                _webview.VerticalScrollBarEnabled = false;
                _webview.HorizontalScrollBarEnabled = false;
                _webview.SetWebViewClient(new VisibleOnFinishWebViewClient());

                //set the size of the font by:
                //1. Starting at the fontsize needed (very large dimension normally set at 100px)
                //2. Divide it by the font scale of the device - which normally is 1
                //Why? Because the DefaultFontSize will set the font size, but then the LoadData method will set it again using the font scale
                _webview.Settings.DefaultFontSize = (int)(textSizePx / fontScale);

                //load the body text as a string (this function should have been rendered with the html tags needed to render the font size initially)
                _webview.LoadData(_bodyText, "text/html", null);

                // From here on the screen is in HTML mode, and the paging buttons scroll the web
                // view.
                isHtmlUIVisible = true;

                //make the webview visible as all customisations are now complete
                _webview.Visibility = ViewStates.Visible;

                // Help must be rebuilt here. OnResume ran before layout, while the web view was
                // not yet visible, so it listed only the back command.
                SetHelp();
            }

            // A false result tells OnGlobalLayout to paginate the body as plain text in the label.
            return isHtmlUIVisible;
        }

        private void _buttonPageUp_Click(object sender, System.EventArgs e)
        {
            // A negative y offset scrolls toward the top of the page.
            _webview.ScrollBy(0, -scrollAmount);
        }

        private void _buttonPageDown_Click(object sender, System.EventArgs e)
        {
            _webview.ScrollBy(0, scrollAmount);
        }

        private void _buttonPageTop_Click(object sender, System.EventArgs e)
        {
            _webview.ScrollTo(0, 0);
        }

        private void _buttonPageBottom_Click(object sender, System.EventArgs e)
        {
            // Scrolls to the content height, reported by the web view, to reach the end of the
            // document.
            _webview.ScrollTo(0, _webview.ContentHeight);
        }

        void _webview_ScrollChange(object sender, View.ScrollChangeEventArgs e)
        {
            // Only the horizontal offset is written, and only to the console.
            System.Console.Write(e.ScrollX);
        }
    }
}
