/*
 * Gives headset list screens a page of at most ItemsPerPage rows with a page bar, an empty-list
 * label and an optional action button, and keeps the voice help commands in step with what is on
 * screen. Subclasses supply ItemCount and the text, detail and selected state for each index.
 * Picks reach OnItemSelected with the index into the whole list, not into the page. RefreshList is
 * the one path that rebuilds the page: it derives the page count, clamps the current page, builds
 * rows for that slice and refreshes the help. Page-bar and button events are wired only between
 * OnStart and OnStop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Cyriro.Mobile.Models.Job;
using Cyriro.Mobile.Models.WorkSummary;
using Cyriro.Mobile.Presentation.RealWear.Controls.ListWithBottomNavigationBar;
using Cyriro.Mobile.Presentation.RealWear.Controls.NavigationBar;
using WorkfloPlus.Core.LocalizationStrings.Generic;
using WorkfloPlus.Core.LocalizationStrings.Schedule;
using WorkfloPlus.Core.ViewModels;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace WorkfloPlus.Realwear.Activities
{
    /// <summary>
    /// A headset list screen: a page of numbered rows ("Select Item N") with the page bar below it,
    /// an empty-list text and one optional action button. Subclasses give the rows and handle picks
    /// by their index in the whole list.
    /// </summary>
    public abstract class BaseListActivity<T> : BaseActivity<T> where T : BaseViewModel
    {
        /// <summary>
        /// A page never holds more rows than this, so the help's select range covers at most one to
        /// five.
        /// </summary>
        public const int ItemsPerPage = 5;

        private Toolbar _toolbar;
        private ListWithBottomNavigationBarControl _pageBar;
        private ListItemAdapter _adapter;

        protected TextView LabelHeading { get; private set; }
        protected TextView LabelEmpty { get; private set; }
        protected Button ButtonAction { get; private set; }

        /// <summary>
        /// This is read fresh on every RefreshList, so subclasses call RefreshList after their
        /// items change.
        /// </summary>
        protected abstract int ItemCount { get; }

        protected abstract string GetItemText(int index);

        protected virtual string GetItemDetail(int index) => null;

        protected virtual bool IsItemSelected(int index) => false;

        protected abstract void OnItemSelected(int index);

        /// <summary>
        /// Called with the visible action button; the screen's own commands come after the list's.
        /// </summary>
        protected virtual void OnActionClicked()
        {
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_list);

            _toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            LabelHeading = FindViewById<TextView>(Resource.Id.label_list_heading);
            LabelEmpty = FindViewById<TextView>(Resource.Id.label_list_empty);
            ButtonAction = FindViewById<Button>(Resource.Id.button_list_action);
            _pageBar = FindViewById<ListWithBottomNavigationBarControl>(Resource.Id.list_with_bottom_navigation_bar);

            var recyclerView = FindViewById<RecyclerView>(Resource.Id.list_recyclerview);
            recyclerView.SetLayoutManager(new LinearLayoutManager(this));
            // RefreshList builds each Row with its whole-list index, and OnRowClicked passes the
            // clicked index straight to OnItemSelected.
            _adapter = new ListItemAdapter(OnRowClicked);
            recyclerView.SetAdapter(_adapter);
            // The list starts on page 1; RefreshList clamps the page once the item count is known.
            _pageBar.CurrentPageNumber = 1;
        }

        protected override void OnStart()
        {
            base.OnStart();
            _pageBar.OnStart();
            // Handlers are attached here and removed in OnStop, so a stopped screen reacts to
            // neither event and each handler is attached once per start.
            _pageBar.OnNavigation += PageBar_OnNavigation;
            ButtonAction.Click += ButtonAction_Click;
        }

        protected override void OnStop()
        {
            base.OnStop();
            _pageBar.OnStop();
            _pageBar.OnNavigation -= PageBar_OnNavigation;
            ButtonAction.Click -= ButtonAction_Click;
        }

        protected override void OnResume()
        {
            base.OnResume();
            // Help is rebuilt on every resume as well as after each refresh.
            SetHelp();
        }

        protected void SetTitle(string title)
        {
            SetupToolbar(_toolbar, GenericStrings.NavigateBack, title, GenericStrings.ShowHelp);
        }

        /// <summary>
        /// Shows the current page again (after the items changed); a page past the end moves back
        /// to the last one.
        /// </summary>
        protected void RefreshList()
        {
            var count = ItemCount;
            // This is ceiling division: 12 items give (12 + 4) / 5 = 3 pages, and 0 items give 0
            // pages.
            var pages = (count + ItemsPerPage - 1) / ItemsPerPage;
            _pageBar.NumPages = pages;
            // The page is clamped to 1..pages, with 1 as the floor even when pages is 0. For
            // example, on page 3 of 12 items, if the count drops to 6, pages becomes 2 and the bar
            // moves to page 2.
            _pageBar.CurrentPageNumber = Math.Max(1, Math.Min(_pageBar.CurrentPageNumber, pages));

            // Page 3 of 12 items starts at index 10 and takes Min(5, 12 - 10) = 2 rows, indexes 10
            // and 11. The Max with 0 keeps the row count from going below zero.
            var first = (_pageBar.CurrentPageNumber - 1) * ItemsPerPage;
            var rows = Enumerable.Range(first, Math.Max(0, Math.Min(ItemsPerPage, count - first)))
                .Select(i => new ListItemAdapter.Row(i, GetItemText(i), GetItemDetail(i), IsItemSelected(i)))
                .ToList();
            _adapter.SetRows(rows);
            // Only the empty label follows the count; the action button's visibility is left to
            // subclasses.
            LabelEmpty.Visibility = count == 0 ? ViewStates.Visible : ViewStates.Gone;
            SetHelp();
        }

        protected void SetHelp()
        {
            var helpCommands = new List<string> { GenericStrings.NavigateBack };
            helpCommands.AddRange(_pageBar.GetHelpCommandForNavigationBarControl());
            // The range counts only the rows on the current page, for example 1 to 2 on a last
            // page of two rows; an empty page adds no select command.
            if (_adapter.ItemCount > 0)
            {
                helpCommands.Add(string.Format(GenericStrings.SelectItemRange, 1, _adapter.ItemCount));
            }

            // The button's own text serves as its voice command and is offered only while the
            // button is visible.
            if (ButtonAction.Visibility == ViewStates.Visible)
            {
                helpCommands.Add(ButtonAction.Text);
            }

            SetHelpCommands(helpCommands);
        }

        /// <summary>
        /// A job row's second line: its download progress, else its state (and overdue flag).
        /// </summary>
        protected static string WorkSummaryDetail(WorkSummaryModel workSummary)
        {
            // Download progress takes precedence over state; at 0 percent the plain downloading
            // text is shown instead of a percentage.
            if (workSummary.IsDownloading)
            {
                return workSummary.DownloadPercentage > 0
                    ? string.Format(ScheduleStrings.DownloadingPercentage, workSummary.DownloadPercentage)
                    : ScheduleStrings.Downloading;
            }

            // With no job instance there is no state, and states other than these four give none
            // either.
            var status = workSummary.JobInstanceId == null ? null : workSummary.Status switch
            {
                JobInstanceStatus.Active => ScheduleStrings.StatusActive,
                JobInstanceStatus.Paused => ScheduleStrings.StatusPaused,
                JobInstanceStatus.Completed => ScheduleStrings.StatusCompleted,
                JobInstanceStatus.Abandoned => ScheduleStrings.StatusAbandoned,
                _ => null
            };
            // string.Join treats a null status as empty, so Trim leaves the overdue text alone;
            // when the job is not overdue the result can be null.
            return workSummary.IsOverdue ? string.Join(" ", status, ScheduleStrings.Overdue).Trim() : status;
        }

        private void OnRowClicked(int index)
        {
            // Every row, page and button event calls OnUserInteraction first, before the subclass
            // acts.
            OnUserInteraction();
            OnItemSelected(index);
        }

        private void PageBar_OnNavigation(object sender, NavigationBarEventArgs e)
        {
            OnUserInteraction();
            // The page number comes from the event; RefreshList then redraws the page and clamps
            // the number again.
            _pageBar.CurrentPageNumber = e.PageNumber;
            RefreshList();
        }

        private void ButtonAction_Click(object sender, EventArgs e)
        {
            OnUserInteraction();
            OnActionClicked();
        }
    }
}
