/*
 * Lays out a single NavigationBarControl in a vertical LinearLayout and forwards the page count,
 * current page, navigation event, lifecycle calls and help commands to it unchanged. The inner bar
 * is created in Build, which both constructors call, so every forwarding member can use it right
 * after construction. Handlers added to OnNavigation are attached to the inner bar itself, so they
 * see the inner bar as sender.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Util;
using Android.Widget;
using Cyriro.Mobile.Presentation.RealWear.Controls.NavigationBar;

namespace Cyriro.Mobile.Presentation.RealWear.Controls.ListWithBottomNavigationBar
{
    /// <summary>
    /// The page bar below a list (the owner's layout holds the RecyclerView list_recyclerview,
    /// gives it its adapter and shows one page at a time): a NavigationBarControl, whose members
    /// it passes on.
    /// </summary>
    public class ListWithBottomNavigationBarControl : LinearLayout
    {
        /// <summary>
        /// Set once in Build and never replaced.
        /// </summary>
        private NavigationBarControl _navigationBar;

        public ListWithBottomNavigationBarControl(Context context) : base(context)
        {
            Build(context);
        }

        public ListWithBottomNavigationBarControl(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Build(context);
        }

        public event EventHandler<NavigationBarEventArgs> OnNavigation
        {
            // Subscribing here attaches the handler directly to the inner bar's event.
            add => _navigationBar.OnNavigation += value;
            remove => _navigationBar.OnNavigation -= value;
        }

        public int NumPages
        {
            get => _navigationBar.NumPages;
            // Setting goes through the inner bar's setter, so the bar refreshes its label and
            // visibility at once.
            set => _navigationBar.NumPages = value;
        }

        public int CurrentPageNumber
        {
            get => _navigationBar.CurrentPageNumber;
            set => _navigationBar.CurrentPageNumber = value;
        }

        /// <summary>
        /// Must be called for the page buttons to raise OnNavigation; OnStop detaches them again.
        /// </summary>
        public void OnStart() => _navigationBar.OnStart();

        public void OnStop() => _navigationBar.OnStop();

        public IEnumerable<string> GetHelpCommandForNavigationBarControl() => _navigationBar.GetHelpCommandForNavigationBarControl();

        private void Build(Context context)
        {
            Orientation = Orientation.Vertical;
            // The fixed id lets layouts and tests find the bar.
            _navigationBar = new NavigationBarControl(context) { Id = Resource.Id.navigation_bar };
            AddView(_navigationBar);
        }
    }
}
