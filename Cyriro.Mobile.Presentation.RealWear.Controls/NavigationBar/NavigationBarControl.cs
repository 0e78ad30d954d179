/*
 * Keeps the page count and current page, and redraws the label and both buttons through Refresh
 * whenever either value is set, so what is shown always matches the last values given. A click
 * does not change the current page: it only raises OnNavigation with the neighbouring page number.
 * GetHelpCommandForNavigationBarControl reads the visibilities that Refresh left, so the offered
 * commands follow the same state.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Cyriro.Mobile.Presentation.RealWear.Controls.NavigationBar
{
    public class NavigationBarEventArgs : EventArgs
    {
        public NavigationBarEventArgs(int pageNumber)
        {
            PageNumber = pageNumber;
        }

        /// <summary>
        /// The page asked for, from 1.
        /// </summary>
        public int PageNumber { get; }
    }

    /// <summary>
    /// A bar of "Previous Page" / "Page X of Y" / "Next Page" for paged content; the button texts are
    /// the voice commands. A button asks for a page through OnNavigation (only between OnStart and
    /// OnStop); the owner shows it and sets CurrentPageNumber. Hidden while there is at most one page.
    /// </summary>
    public class NavigationBarControl : LinearLayout
    {
        public const string PreviousPageCommand = "Previous Page";
        public const string NextPageCommand = "Next Page";
        public const string PageNumberFormat = "Page {0} of {1}";

        private Button _buttonPrevious;
        private Button _buttonNext;
        private TextView _labelPageNumber;
        /// <summary>
        /// Starts at 0, so a new bar is hidden until NumPages is set above 1.
        /// </summary>
        private int _numPages;
        private int _currentPageNumber = 1;

        public NavigationBarControl(Context context) : base(context)
        {
            Build(context);
        }

        public NavigationBarControl(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Build(context);
        }

        public event EventHandler<NavigationBarEventArgs> OnNavigation;

        public int NumPages
        {
            get => _numPages;
            // Neither setter clamps: CurrentPageNumber 5 with NumPages 3 shows "Page 5 of 3" with
            // only Previous visible.
            set { _numPages = value; Refresh(); }
        }

        public int CurrentPageNumber
        {
            get => _currentPageNumber;
            set { _currentPageNumber = value; Refresh(); }
        }

        /// <summary>
        /// Calls must pair with OnStop; two OnStart calls in a row attach each handler twice, and
        /// one click then raises OnNavigation twice.
        /// </summary>
        public void OnStart()
        {
            _buttonPrevious.Click += ButtonPrevious_Click;
            _buttonNext.Click += ButtonNext_Click;
        }

        public void OnStop()
        {
            _buttonPrevious.Click -= ButtonPrevious_Click;
            _buttonNext.Click -= ButtonNext_Click;
        }

        /// <summary>
        /// The voice commands the bar offers now.
        /// </summary>
        public IEnumerable<string> GetHelpCommandForNavigationBarControl()
        {
            var commands = new List<string>();
            // A hidden bar offers no commands, whatever the visibility of its buttons.
            if (Visibility != ViewStates.Visible)
            {
                return commands;
            }

            if (_buttonPrevious.Visibility == ViewStates.Visible)
            {
                commands.Add(PreviousPageCommand);
            }

            if (_buttonNext.Visibility == ViewStates.Visible)
            {
                commands.Add(NextPageCommand);
            }

            return commands;
        }

        private void Build(Context context)
        {
            Orientation = Orientation.Horizontal;
            _buttonPrevious = new Button(context) { Id = Resource.Id.button_previous_page, Text = PreviousPageCommand };
            _labelPageNumber = new TextView(context) { Id = Resource.Id.label_page_number };
            _buttonNext = new Button(context) { Id = Resource.Id.button_next_page, Text = NextPageCommand };
            AddView(_buttonPrevious);
            AddView(_labelPageNumber);
            AddView(_buttonNext);
            // The first Refresh hides the bar, because NumPages is still 0, and sets the label to
            // "Page 1 of 0".
            Refresh();
        }

        private void Refresh()
        {
            // With NumPages 3 on page 1 the bar shows "Page 1 of 3", Previous invisible and Next
            // visible; on page 3, Previous is visible and Next invisible.
            Visibility = _numPages > 1 ? ViewStates.Visible : ViewStates.Gone;
            _labelPageNumber.Text = string.Format(PageNumberFormat, _currentPageNumber, _numPages);
            // Invisible rather than Gone keeps each button's space, so the label does not shift
            // from page to page.
            _buttonPrevious.Visibility = _currentPageNumber > 1 ? ViewStates.Visible : ViewStates.Invisible;
            _buttonNext.Visibility = _currentPageNumber < _numPages ? ViewStates.Visible : ViewStates.Invisible;
        }

        private void ButtonPrevious_Click(object sender, EventArgs e)
        {
            // The check keeps any requested page within 1 to NumPages, whatever the buttons'
            // visibility.
            if (_currentPageNumber > 1)
            {
                OnNavigation?.Invoke(this, new NavigationBarEventArgs(_currentPageNumber - 1));
            }
        }

        private void ButtonNext_Click(object sender, EventArgs e)
        {
            if (_currentPageNumber < _numPages)
            {
                OnNavigation?.Invoke(this, new NavigationBarEventArgs(_currentPageNumber + 1));
            }
        }
    }
}
