// Stand-in for the Android device (part of AndroidHost): a person's actions, read from standard input
// one a line, carried out on the main thread as touch, keyboard, scanner and back-key events.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.RecyclerView.Widget;
using AndroidX.SwipeRefreshLayout.Widget;
using Google.Android.Material.Tabs;

namespace AndroidHost
{
    internal sealed class Commands
    {
        private const string Help =
            "commands: show [all] | tap ID | type ID TEXT | check ID | enter ID | item LISTID N [ID] | menu ID | back | scan TEXT | open URI | wait SECONDS [TEXT] | quit";
        private readonly int _settleMs;
        private volatile bool _quit;

        public Commands(int settleMs) { _settleMs = settleMs; }

        public bool Quit => _quit;

        /// <summary>Reader thread: each line runs on the main thread, then the app settles before the next.</summary>
        public void ReadInput()
        {
            var echo = Console.IsInputRedirected;
            Settle();
            string line;
            while (!_quit && (line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#", StringComparison.Ordinal)) continue;
                if (echo) Device.Out("> " + line);
                var (verb, rest) = Split(line);
                if (verb == "quit" || verb == "exit") break;
                if (verb == "wait")
                {
                    var text = rest.Contains(' ') ? rest.Substring(rest.IndexOf(' ') + 1).Trim() : "";
                    if (!double.TryParse(rest.Split(' ')[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var seconds)) { Device.Out("error: wait SECONDS [TEXT]"); continue; }
                    // Time passes; while the app is idle the device's clock skips ahead to the next
                    // delayed item due within the wait (a periodic job, say) instead of sleeping.
                    var end = MainLoop.Now + (long)(seconds * 1000);
                    while (!_quit && MainLoop.Now < end && !(text.Length > 0 && OnScreen(text)))
                    {
                        var next = MainLoop.NextDue;
                        if (next > MainLoop.Now && next <= end && MainLoop.IsIdle(_settleMs)) MainLoop.SkipTo(next.Value);
                        else Thread.Sleep((int)Math.Clamp(end - MainLoop.Now, 1, 20));
                    }
                    if (text.Length > 0 && !OnScreen(text)) Device.Out($"(not on the screen after {seconds} s: {text})");
                    Settle();
                    continue;
                }
                using (var done = new ManualResetEventSlim())
                {
                    MainLoop.Post(() =>
                    {
                        try { Execute(verb, rest); }
                        catch (Exception e) { MainLoop.Crash(e); }
                        finally { done.Set(); }
                    });
                    done.Wait();
                }
                Settle();
            }
            _quit = true;
        }

        /// <summary>Whether what `show` prints holds the text (read on the main thread).</summary>
        private static bool OnScreen(string text)
        {
            var found = false;
            using (var done = new ManualResetEventSlim())
            {
                MainLoop.Post(() =>
                {
                    try { Device.LayoutPass(); found = Screen.Text(false).Contains(text); }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            return found;
        }

        /// <summary>Waits until the main queue has been quiet for the settle time (at most 15 s).</summary>
        private void Settle()
        {
            var end = DateTime.UtcNow.AddSeconds(15);
            while (!_quit && DateTime.UtcNow < end && !MainLoop.IsIdle(_settleMs)) Thread.Sleep(20);
        }

        private static (string, string) Split(string s)
        {
            var i = s.IndexOf(' ');
            return i < 0 ? (s.ToLowerInvariant(), "") : (s.Substring(0, i).ToLowerInvariant(), s.Substring(i + 1).Trim());
        }

        private static void Execute(string verb, string rest)
        {
            Device.LayoutPass();
            var top = Device.Top;
            if (verb == "show") { Screen.Print(rest == "all"); return; }
            if (verb == "help") { Device.Out(Help); return; }
            if (verb == "open") { Device.StartActivity(Device.App, Program.ViewIntent(Device.AppAssembly.GetTypes(), null, rest), -1, null); return; }
            if (verb == "scan")
            {
                Interact(top);
                var waiting = top is Activity a && Describe(a).Contains("barcode") || Android.Bluetooth.BluetoothSocket.AnyConnected;
                Device.Scan(rest);
                if (!waiting) Device.Out("(no scanner is open: the code is kept for the next scan)");
                return;
            }
            if (top == null) { Device.Out("error: no screen (the app has no activity)"); return; }
            Interact(top);
            switch (verb)
            {
                case "back": Back(top); break;
                case "tap": Tap(top, rest); break;
                case "type": Type(top, rest); break;
                case "check": Check(top, rest); break;
                case "enter": Enter(top, rest); break;
                case "item": Item(top, rest); break;
                case "menu": Menu(top, rest); break;
                default: Device.Out("error: unknown command '" + verb + "'. " + Help); break;
            }
        }

        private static string Describe(Activity a) => Device.Describe(a);

        private static void Interact(Activity top)
        {
            Device.UserInput();
            top?.OnUserInteraction();
        }

        private static void Back(Activity top)
        {
            var dialog = top.Dialogs.LastOrDefault(d => d.IsShowing);
            if (dialog != null)
            {
                if (dialog.Cancelable) dialog.Cancel();
                else Device.Out("(the dialog cannot be cancelled)");
                return;
            }
            top.OnBackPressed();
        }

        /// <summary>Views of the screen a person can reach: the top dialog, else the activity's content.</summary>
        internal static IEnumerable<View> Roots(Activity top)
        {
            var dialog = top.Dialogs.LastOrDefault(d => d.IsShowing);
            if (dialog != null) return new View[] { dialog.Window };
            return new View[] { top.Content };
        }

        /// <summary>Shown views whose id name (or else text, or RealWear voice command "hf_use_description|TEXT": tappable ones
        /// first) is the given one; views outside lists first.</summary>
        private static View Find(Activity top, string key, bool mustExist = true)
        {
            var found = new List<(View View, bool InList)>();
            void Walk(View v, bool inList)
            {
                if (v.Visibility != ViewStates.Visible) return;
                found.Add((v, inList));
                if (v is ViewGroup g)
                    foreach (var c in g.Children) Walk(c, inList || v is RecyclerView || v is ListView);
            }
            foreach (var r in Roots(top)) Walk(r, false);
            var byId = found.Where(x => string.Equals(ResTable.IdName(x.View.Id), key, StringComparison.OrdinalIgnoreCase)).OrderBy(x => ResTable.IdName(x.View.Id) != key).ThenBy(x => x.InList).ToList();
            var hit = byId.FirstOrDefault().View
                      ?? found.Where(x => x.View is TextView t && string.Equals(t.Text?.Trim(), key, StringComparison.OrdinalIgnoreCase)
                                          || string.Equals(x.View.ContentDescription, "hf_use_description|" + key, StringComparison.OrdinalIgnoreCase))
                          .OrderBy(x => !x.View.HasClickHandlers && !(x.View is CompoundButton)).ThenBy(x => x.InList).FirstOrDefault().View;
            if (hit == null && mustExist) Device.Out($"error: no view '{key}' on the screen (see `show`)");
            return hit;
        }

        private static void Tap(Activity top, string key)
        {
            // "Show Help" is also RealWear's own voice command: it lists the commands the screen broadcast.
            var help = key.Equals("Show Help", StringComparison.OrdinalIgnoreCase) && Device.Help.Screen == top;
            var v = Find(top, key, !help);
            if (help && (v == null || !v.HasClickHandlers)) { Device.Out("help: " + string.Join(" | ", Device.Help.Commands ?? new string[0])); return; }
            if (v == null) return;
            if (!v.Enabled) { Device.Out($"error: '{key}' is disabled"); return; }
            Click(v, key);
        }

        private static void Click(View v, string key)
        {
            switch (v)
            {
                case SwipeRefreshLayout s: s.PullToRefresh(); return;
                case CompoundButton c: c.Toggle(); break;
            }
            v.RequestFocus();
            if (!v.PerformClick() && !(v is CompoundButton) && !v.Touch()) Device.Out($"(nothing happened: '{key}' has no click handler)");
        }

        private static void Type(Activity top, string rest)
        {
            var (key, text) = SplitKey(rest);
            var v = Find(top, key);
            switch (v)
            {
                case null: return;
                case DatePicker d: d.Value = text; return;
                case TimePicker t: t.Value = text; return;
                // The field's whole text is replaced in one step and the cursor is put at its end.
                // A person typing on an Android device enters text key by key through the
                // keyboard, so key listeners here see no key events.
                case EditText e when e.Enabled: e.RequestFocus(); e.Text = text; e.SetSelection(e.Length()); return;
                case EditText _: Device.Out($"error: '{key}' is disabled"); return;
                default: Device.Out($"error: '{key}' is a {v.GetType().Name}, not a text field"); return;
            }
        }

        private static (string, string) SplitKey(string rest)
        {
            var i = rest.IndexOf(' ');
            return i < 0 ? (rest, "") : (rest.Substring(0, i), rest.Substring(i + 1));
        }

        private static void Check(Activity top, string key)
        {
            var v = Find(top, key);
            if (v == null) return;
            if (!(v is CompoundButton c)) { Device.Out($"error: '{key}' is a {v.GetType().Name}, not a switch or check box"); return; }
            if (!c.Enabled) { Device.Out($"error: '{key}' is disabled"); return; }
            // Check flips Checked directly and never calls PerformClick, so only checked-change
            // handlers run. This matches Android's setChecked, which does not fire a click
            // listener; `tap` on the same switch goes through Click instead.
            c.Checked = !c.Checked;
        }

        private static void Enter(Activity top, string key)
        {
            if (Find(top, key) is TextView t)
            {
                if (!t.PerformEditorAction(t.ImeOptions)) Device.Out($"(nothing happened: '{key}' has no editor action handler)");
            }
        }

        private static void Item(Activity top, string rest)
        {
            var parts = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length < 2 || !int.TryParse(parts[1], out var n)) { Device.Out("error: item LISTID N [ID]"); return; }
            var list = Find(top, parts[0]);
            switch (list)
            {
                case null: return;
                case TabLayout tabs:
                    if (n < 0 || n >= tabs.TabCount) { Device.Out($"error: '{parts[0]}' has {tabs.TabCount} tabs"); return; }
                    tabs.GetTabAt(n).Select();
                    return;
                case RecyclerView rv:
                    if (n < 0 || n >= rv.Holders.Count) { Device.Out($"error: '{parts[0]}' has {rv.Holders.Count} items"); return; }
                    TapItem(rv.Holders[n].ItemView, parts.Length > 2 ? parts[2] : null, rest);
                    return;
                case ListView lv:
                    if (n < 0 || n >= lv.ChildCount) { Device.Out($"error: '{parts[0]}' has {lv.ChildCount} items"); return; }
                    lv.PerformItemClick(n);
                    if (parts.Length > 2 || lv.GetChildAt(n).HasClickHandlers) TapItem(lv.GetChildAt(n), parts.Length > 2 ? parts[2] : null, rest);
                    return;
                default:
                    Device.Out($"error: '{parts[0]}' is a {list.GetType().Name}, not a list or tabs");
                    return;
            }
        }

        private static void TapItem(View itemView, string id, string what)
        {
            View target = null;
            void Walk(View v)
            {
                if (target != null || v.Visibility != ViewStates.Visible) return;
                var match = id == null
                    ? v.HasClickHandlers || v is CompoundButton
                    : string.Equals(ResTable.IdName(v.Id), id, StringComparison.OrdinalIgnoreCase);
                if (match) { target = v; return; }
                if (v is ViewGroup g) foreach (var c in g.Children) Walk(c);
            }
            Walk(itemView);
            if (target == null) { Device.Out($"error: nothing to tap in item {what}"); return; }
            if (!target.Enabled) { Device.Out($"error: item {what} is disabled"); return; }
            Click(target, what);
        }

        private static void Menu(Activity top, string key)
        {
            IMenuItem item;
            // The home/up item is built here and delivered to OnOptionsItemSelected whether or not
            // the action bar shows an up button. On Android it only arrives when the displayed
            // home button is tapped.
            if (key.Equals("home", StringComparison.OrdinalIgnoreCase) || key.Equals("up", StringComparison.OrdinalIgnoreCase))
                item = new MenuItem(Android.Resource.Id.Home);
            else
            {
                item = (top.OptionsMenu as Android.Views.Menu)?.Items.FirstOrDefault(i =>
                    string.Equals(ResTable.IdName(i.ItemId), key, StringComparison.OrdinalIgnoreCase) || string.Equals(i.Title, key, StringComparison.OrdinalIgnoreCase));
                if (item == null) { Device.Out($"error: no menu item '{key}' (see `show`)"); return; }
                if (!item.IsVisible || !item.IsEnabled) { Device.Out($"error: menu item '{key}' is {(item.IsVisible ? "disabled" : "hidden")}"); return; }
            }
            top.OnOptionsItemSelected(item);
        }
    }
}
