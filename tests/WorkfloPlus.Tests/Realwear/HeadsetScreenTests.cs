// The headset app's own screen rules, on the Android stand-in with the app's real container
// (MainApplication.Initialize): the selection list's minimum and maximum picks, the transfer list's
// pages and the text detail screen's pages.
extern alias realwear;
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using WorkfloPlus.Core;
using WorkfloPlus.Core.WebApi.Workflows.DataContracts;
using realwear::WorkfloPlus.Droid.Application;
using realwear::WorkfloPlus.Realwear;
using realwear::WorkfloPlus.Realwear.Activities;
using realwear::WorkfloPlus.Realwear.Activities.Navigation;
using realwear::WorkfloPlus.Realwear.Activities.TransferJob;
using Xunit;
using ControlIds = Cyriro.Mobile.Presentation.RealWear.Controls.Resource.Id;

namespace WorkfloPlus.Tests.Realwear
{
    /// <summary>
    /// The collection name keeps these tests from running alongside other classes in the same
    /// collection, because App.Container is one shared static that each test here builds and then
    /// throws away.
    /// </summary>
    [Collection("App.Container")]
    public class HeadsetScreenTests : IDisposable
    {
        /// <summary>
        /// Every test starts from an empty activity stack and a freshly built app container, so
        /// screens left by an earlier test can't show up in Device.Top.
        /// </summary>
        public HeadsetScreenTests()
        {
            ResTable.HideApp(typeof(WorkfloPlus.Droid.Resource).Assembly);
            Device.Stack.Clear();
            MainApplication.Initialize(Application.Context);
        }

        /// <summary>
        /// Activities are finished from a snapshot of the stack, so the loop is not disturbed while
        /// they finish. The main loop is then drained so the finish work runs before the container
        /// is disposed and set to null, which the next constructor's Initialize needs.
        /// </summary>
        public void Dispose()
        {
            foreach (var activity in Device.Stack.ToArray())
                activity.Finish();
            MainLoop.Drain();
            Device.Stack.Clear();
            App.Container.Dispose();
            App.Container = null;
        }

        [Fact]
        public void Selection_list_confirms_only_between_the_minimum_and_maximum_picks_across_pages()
        {
            // Two to three picks are allowed, and "Seal" starts ticked. One pick is below the
            // minimum, so confirm starts disabled.
            var items = new[] { "Valve", "Seal", "Gasket", "Bolt", "Nut", "Washer", "Pipe" };
            var list = Start<SelectionListActivity>(SelectionListActivityNavigation.CreateNavigationIntent(Application.Context, 2, 3, items, new[] { "Seal" }, false));
            var confirm = list.FindViewById<Button>(Resource.Id.button_list_action);
            Assert.False(confirm.Enabled);

            // Valve plus Seal makes two picks, which is enough to confirm.
            TapRow(list, 0);
            Assert.True(confirm.Enabled);
            TapRow(list, 3);
            // Bolt is the third pick, so the tap on Nut is refused at the maximum. The ticked rows
            // stay Valve, Seal and Bolt.
            TapRow(list, 4);
            Assert.Equal(new[] { "Valve", "Seal", "Bolt" }, Rows(list, true));

            // Unticking Seal frees one pick. The next page holds the sixth and seventh items, so a
            // page shows five rows, and the freed pick goes to Washer there.
            TapRow(list, 1);
            Tap(list, ControlIds.button_next_page);
            Assert.Equal(new[] { "Washer", "Pipe" }, Rows(list, false));
            TapRow(list, 0);
            Tap(list, Resource.Id.button_list_action);

            Assert.True(list.IsFinishing);
            Assert.Equal(Result.Ok, list.ResultCode);
            // The result keeps the items' order (Valve, Bolt, Washer), not the order they were
            // tapped, and it includes a pick made on another page.
            Assert.Equal(new[] { "Valve", "Bolt", "Washer" }, list.ResultData.GetStringArrayExtra("SelectionResults"));
        }

        [Fact]
        public void Transfer_list_pages_the_users_five_at_a_time_and_a_row_picks_its_own_user()
        {
            // Twelve users at five per page gives three pages. The last page holds users 11 and
            // 12, and the next button is hidden there.
            var users = Enumerable.Range(1, 12).Select(i => new User { UserId = i.ToString(), Username = $"user{i:00}" }).ToList();
            var screen = Start<TransferJobActivity>(TransferJobActivityNavigation.CreateNavigationIntent(Application.Context, Guid.NewGuid(), users));

            Assert.Equal(new[] { "user01", "user02", "user03", "user04", "user05" }, Users(screen));
            Assert.Equal("Page 1 of 3", PageLabel(screen));
            Tap(screen, ControlIds.button_next_page);
            Tap(screen, ControlIds.button_next_page);
            Assert.Equal(new[] { "user11", "user12" }, Users(screen));
            Assert.Equal(ViewStates.Invisible, screen.FindViewById(ControlIds.button_next_page).Visibility);
            Tap(screen, ControlIds.button_previous_page);
            Assert.Equal("Page 2 of 3", PageLabel(screen));

            // Page 2 shows user06 to user10, so holder 1 is user07. Its own button opens a dialog
            // that names that user.
            List(screen).Holders[1].ItemView.FindViewById<Button>(Resource.Id.button_user).PerformClick();
            MainLoop.Drain();
            Assert.Contains("user07", ((AlertDialog)screen.Dialogs.Last()).MessageText);
        }

        [Fact]
        public void Text_detail_splits_a_long_text_into_pages_that_the_page_bar_walks()
        {
            // Thirty words are enough to need more than two pages.
            var body = string.Join(" ", Enumerable.Range(1, 30).Select(i => $"word{i}"));
            var screen = Start<TextDetailActivity>(TextDetailActivityNavigation.CreateNavigationIntent(Application.Context, "Comments", "Pump check", body));
            var label = screen.FindViewById<TextView>(Resource.Id.labelPageText);
            var pages = new List<string> { label.Text };
            // The pages are gathered by tapping next while that button is visible, so the last
            // text added is the last page.
            while (screen.FindViewById(ControlIds.button_next_page).Visibility == ViewStates.Visible)
            {
                Tap(screen, ControlIds.button_next_page);
                pages.Add(label.Text);
            }

            Assert.True(pages.Count > 2);
            Assert.Equal($"Page {pages.Count} of {pages.Count}", PageLabel(screen));
            // Every page but the last ends in "..." and every page but the first begins with "...
            // ". Once those marks are removed, the pages join back into the exact body, so the
            // split loses and adds no other text.
            Assert.All(pages.Take(pages.Count - 1), p => Assert.EndsWith("...", p));
            Assert.All(pages.Skip(1), p => Assert.StartsWith("... ", p));
            Assert.Equal(body, string.Concat(pages.Select(p => p.Replace("... ", "").Replace("...", ""))));
            Tap(screen, ControlIds.button_previous_page);
            Assert.Equal(pages[pages.Count - 2], label.Text);
        }

        private static T Start<T>(Intent intent) where T : Activity
        {
            // Device.Top must be the new screen of the asked type once the queued work and the
            // layout have run.
            Device.StartActivity(Application.Context, intent, -1, null);
            Settle();
            return Assert.IsType<T>(Device.Top);
        }

        /// <summary>
        /// The main loop is drained a second time because the layout pass can queue more work, such
        /// as list rows being bound, before the test reads the views.
        /// </summary>
        private static void Settle()
        {
            MainLoop.Drain();
            Device.LayoutPass();
            MainLoop.Drain();
        }

        private static void Tap(Activity screen, int id)
        {
            // PerformClick returns false when the view has no click handler, so a tap on a dead
            // control fails the test here.
            Assert.True(screen.FindViewById(id).PerformClick());
            Settle();
        }

        private static RecyclerView List(Activity screen) => screen.FindViewById<RecyclerView>(Resource.Id.list_recyclerview);

        private static void TapRow(Activity screen, int row)
        {
            // The row is a holder index on the current page, not the item's index in the whole
            // list.
            List(screen).Holders[row].ItemView.FindViewById<Button>(Resource.Id.button_item).PerformClick();
            Settle();
        }

        /// <summary>
        /// With ticked false every shown row is returned; with true, only rows whose selected mark
        /// is visible.
        /// </summary>
        private static IEnumerable<string> Rows(Activity screen, bool ticked) => List(screen).Holders
            .Where(h => !ticked || h.ItemView.FindViewById(Resource.Id.image_item_selected).Visibility == ViewStates.Visible)
            .Select(h => h.ItemView.FindViewById<Button>(Resource.Id.button_item).Text);

        private static IEnumerable<string> Users(Activity screen) =>
            List(screen).Holders.Select(h => h.ItemView.FindViewById<Button>(Resource.Id.button_user).Text);

        private static string PageLabel(Activity screen) => screen.FindViewById<TextView>(ControlIds.label_page_number).Text;
    }
}
