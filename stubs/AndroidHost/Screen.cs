// Stand-in for the Android device (part of AndroidHost): prints what the screen shows, one view a
// line: "ID Type "text" state...", indented under its parents; lists as numbered items.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.App;
using Android.Runtime;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.RecyclerView.Widget;
using AndroidX.SwipeRefreshLayout.Widget;
using Google.Android.Material.Tabs;

namespace AndroidHost
{
    internal static class Screen
    {
        public static void Print(bool all) => Device.Out(Text(all));

        /// <summary>What `show` prints.</summary>
        public static string Text(bool all)
        {
            var top = Device.Top;
            var sb = new StringBuilder();
            if (top == null)
            {
                return "screen: none (the app has no activity)";
            }
            sb.Append("screen: ").Append(Device.Describe(top));
            if (top is AppCompatActivity compat && !string.IsNullOrEmpty(compat.SupportActionBar.Title)) sb.Append(" title=").Append(Quote(compat.SupportActionBar.Title));
            if (top is AppCompatActivity c2 && c2.SupportActionBar.HomeAsUp) sb.Append(" [up]");
            sb.AppendLine();
            if (Device.Describe(top).StartsWith("external:"))
                sb.AppendLine("  (another app's screen: `back` returns" + (Device.Describe(top).Contains("barcode") ? ", `scan TEXT` reads a code)" : ")"));
            var lines = new List<string>();
            Walk(top.Content, 1, all, lines);
            foreach (var l in lines) sb.AppendLine(l);
            if (top.OptionsMenu is Android.Views.Menu menu && menu.Items.Any(i => i.IsVisible || all))
                sb.AppendLine("  menu: " + string.Join(", ", menu.Items.Where(i => i.IsVisible || all).Select(i =>
                    $"{ResTable.IdName(i.ItemId) ?? "-"} {Quote(i.Title)}{(i.IsEnabled ? "" : " disabled")}{(i.IsVisible ? "" : " hidden")}")));
            foreach (var d in top.Dialogs.Where(d => d.IsShowing))
            {
                sb.Append("  dialog: ").Append(d.GetType().Name);
                if (d.TitleText != null) sb.Append(" title=").Append(Quote(d.TitleText));
                if (!d.Cancelable) sb.Append(" [not cancelable]");
                sb.AppendLine();
                if (d.MessageText != null) sb.Append("    message=").AppendLine(Quote(d.MessageText));
                lines.Clear();
                Walk(d.Window, 2, all, lines);
                foreach (var l in lines) sb.AppendLine(l);
            }
            return sb.ToString().TrimEnd();
        }

        private static void Walk(View v, int depth, bool all, List<string> lines)
        {
            if (v == null || (!all && v.Visibility != ViewStates.Visible)) return;
            var indent = new string(' ', depth * 2);
            if (Device.FragmentViews.TryGetValue(v, out var fragment))
            {
                lines.Add($"{indent}[fragment {fragment.GetType().Name}]");
                depth++;
                indent += "  ";
            }
            var line = Describe(v, all);
            if (line != null)
            {
                lines.Add(indent + line);
                depth++;
            }
            switch (v)
            {
                case RecyclerView rv:
                    for (var i = 0; i < rv.Holders.Count; i++) lines.Add($"{indent}  [{i}] {Item(rv.Holders[i].ItemView, all)}");
                    return;
                case ListView lv:
                    for (var i = 0; i < lv.ChildCount; i++)
                        lines.Add($"{indent}  [{i}] {Item(lv.GetChildAt(i), all)}{(lv.CheckedItemPosition == i ? " (checked)" : "")}");
                    return;
                case TabLayout tabs:
                    for (var i = 0; i < tabs.TabCount; i++)
                        lines.Add($"{indent}  [{i}] {Quote(tabs.GetTabAt(i).Text)}{(tabs.GetTabAt(i).IsSelected ? " (selected)" : "")}");
                    break;
            }
            // A WebView's children are not walked. Its page is printed through Describe as
            // PlainText, since on Android a page's content is not a tree of views.
            if (v is ViewGroup g && !(v is WebView))
                foreach (var c in g.Children) Walk(c, depth, all, lines);
        }

        /// <summary>An item's views on one line, separated by " | ".</summary>
        private static string Item(View itemView, bool all)
        {
            var parts = new List<string>();
            void Collect(View v)
            {
                if (!all && v.Visibility != ViewStates.Visible) return;
                if (Describe(v, all) is string d) parts.Add(d);
                if (v is ViewGroup g && !(v is RecyclerView) && !(v is WebView)) foreach (var c in g.Children) Collect(c);
            }
            Collect(itemView);
            return parts.Count == 0 ? "(empty)" : string.Join(" | ", parts);
        }

        /// <summary>"id Type "text" state", or null for an unnamed container with nothing to show.</summary>
        private static string Describe(View v, bool all)
        {
            var id = ResTable.IdName(v.Id);
            if (id == "content" && v.Parent == null) id = null;
            var state = new List<string>();
            string text = null;
            switch (v)
            {
                case TextView t:
                    text = t.Text;
                    if (string.IsNullOrEmpty(t.Text) && !string.IsNullOrEmpty(t.Hint)) state.Add("hint=" + Quote(t.Hint));
                    break;
                case WebView w: text = w.PlainText; break;
                case DatePicker d: text = d.Value; break;
                case TimePicker tp: text = tp.Value; break;
            }
            if (v is CompoundButton cb) state.Add(cb.Checked ? "checked" : "unchecked");
            if (v is ImageView iv && iv.Drawable != null) state.Add("image=" + iv.Drawable);
            if (v is SwipeRefreshLayout s && s.Refreshing) state.Add("refreshing");
            if (v is RecyclerView rv) state.Add($"{rv.Holders.Count} items");
            if (v is ListView lv) state.Add($"{lv.ChildCount} items");
            if (v is TabLayout tl) state.Add($"{tl.TabCount} tabs");
            if (!v.Enabled) state.Add("disabled");
            if (v.Visibility != ViewStates.Visible) state.Add(v.Visibility.ToString().ToLowerInvariant());
            var named = id != null || !string.IsNullOrEmpty(text) || state.Any(x => x.StartsWith("hint=")) || v is EditText || v is RecyclerView || v is ListView;
            if (!named && !(all && !(v is ViewGroup))) return null;
            var sb = new StringBuilder(id ?? "-").Append(' ').Append(v.GetType().Name);
            if (text != null) sb.Append(' ').Append(Quote(text));
            foreach (var x in state) sb.Append(' ').Append(x);
            return sb.ToString();
        }

        private static string Quote(string s) =>
            "\"" + (s ?? "").Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\r", "").Replace("\n", "\\n") + "\"";
    }
}
