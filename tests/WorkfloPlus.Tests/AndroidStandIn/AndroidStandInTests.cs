// Tests of the Android stand-in (stubs/Android): layouts, view state and listeners, the back stack
// with results, fragments and lists, driven through its main-thread queue as the host does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.RecyclerView.Widget;
using Xunit;
using Fragment = AndroidX.Fragment.App.Fragment;

namespace WorkfloPlus.Tests.AndroidStandIn
{
    /// <summary>The ids and layouts of these tests, as an app's generated Resource class holds them.</summary>
    public class Resource
    {
        public class Id
        {
            public const int t_label = 0x7f090001, t_input = 0x7f090002, t_button = 0x7f090003, t_list = 0x7f090004;
            /// <summary>
            /// t_not_in_layout is named in no layout file written below, so a lookup for it must
            /// come back empty.
            /// </summary>
            public const int t_item_text = 0x7f090005, t_frame = 0x7f090006, t_not_in_layout = 0x7f090007;
        }

        public class Layout
        {
            public const int t_main = 0x7f0a0001, t_row = 0x7f0a0002, t_fragment = 0x7f0a0003;
        }

        public class Color
        {
            public const int t_navy = 0x7f0b0001;
        }
    }

    [CollectionDefinition("Android stand-in", DisableParallelization = true)]
    public class AndroidStandInCollection { }

    [Collection("Android stand-in")]
    public class AndroidStandInTests
    {
        private static readonly List<string> Events = new List<string>();

        /// <summary>
        /// Writes the layouts and values the tests inflate into a fresh temporary Resources folder
        /// and names that folder in ANDROID_RES_DIRS. The Guid keeps separate runs apart. This runs
        /// once, before the first test.
        /// </summary>
        static AndroidStandInTests()
        {
            var dir = Path.Combine(Path.GetTempPath(), "android-stand-in-tests-" + Guid.NewGuid().ToString("N"), "Resources");
            Directory.CreateDirectory(Path.Combine(dir, "layout"));
            Directory.CreateDirectory(Path.Combine(dir, "values"));
            const string ns = "xmlns:android=\"http://schemas.android.com/apk/res/android\"";
            File.WriteAllText(Path.Combine(dir, "layout", "t_main.xml"),
                $"<LinearLayout {ns}><TextView android:id=\"@+id/t_label\" android:text=\"@string/t_hello\"/>" +
                "<EditText android:id=\"@+id/t_input\" android:hint=\"Name\"/><Button android:id=\"@+id/t_button\" android:text=\"Go\"/>" +
                "<androidx.recyclerview.widget.RecyclerView android:id=\"@+id/t_list\"/><FrameLayout android:id=\"@+id/t_frame\"/></LinearLayout>");
            File.WriteAllText(Path.Combine(dir, "layout", "t_row.xml"), $"<TextView {ns} android:id=\"@+id/t_item_text\"/>");
            File.WriteAllText(Path.Combine(dir, "layout", "t_fragment.xml"), $"<TextView {ns} android:text=\"In a fragment\"/>");
            // t_navy is written without alpha, and the first test expects it read back as
            // #FF0A2240, with a full alpha byte added.
            File.WriteAllText(Path.Combine(dir, "values", "values.xml"),
                "<resources><string name=\"t_hello\">Hello</string><color name=\"t_navy\">#0A2240</color></resources>");
            System.Environment.SetEnvironmentVariable("ANDROID_RES_DIRS", dir);
            // Names this assembly, which holds the Resource class and the test activities, as the
            // app's.
            Device.AppAssembly = typeof(AndroidStandInTests).Assembly;
        }

        /// <summary>
        /// xUnit builds a new instance for every test, so this clears the activity stack and the
        /// event log that the last test left behind.
        /// </summary>
        public AndroidStandInTests()
        {
            Device.Stack.Clear();
            Events.Clear();
        }

        /// <summary>
        /// Starts the activity from the app context with request code -1, so no result is expected
        /// back. It then drains the main-thread queue so the launch and its lifecycle calls run,
        /// and returns the top activity. The cast throws if another activity ended up on top.
        /// </summary>
        private static T Start<T>(Intent intent = null) where T : Activity
        {
            Device.StartActivity(Device.App, intent ?? new Intent(Device.App, typeof(T)), -1, null);
            MainLoop.Drain();
            return (T)Device.Top;
        }

        [Fact]
        public void Layout_builds_the_views_and_a_lookup_finds_only_what_it_holds()
        {
            var a = Start<MainTestActivity>();

            Assert.Equal("Hello", a.FindViewById<TextView>(Resource.Id.t_label).Text);
            Assert.Equal("Name", a.FindViewById<EditText>(Resource.Id.t_input).Hint);
            Assert.Null(a.FindViewById<TextView>(Resource.Id.t_not_in_layout));
            // t_label is a TextView, so asking for it as a Button fails the cast rather than
            // giving null.
            Assert.Throws<InvalidCastException>(() => a.FindViewById<Button>(Resource.Id.t_label));
            Assert.Equal("#FF0A2240", a.Resources.GetString(Resource.Color.t_navy));
        }

        [Fact]
        public void A_click_runs_the_handler_and_views_keep_their_state()
        {
            var a = Start<MainTestActivity>();
            a.FindViewById<EditText>(Resource.Id.t_input).Text = "Ann";

            // PerformClick is true when a click handler ran. The handler disables the button at
            // once, but its label update goes through RunOnUiThread, so the queue is drained
            // before the label is read.
            Assert.True(a.FindViewById<Button>(Resource.Id.t_button).PerformClick());
            MainLoop.Drain();

            Assert.Equal("Hi Ann", a.FindViewById<TextView>(Resource.Id.t_label).Text);
            Assert.False(a.FindViewById<Button>(Resource.Id.t_button).Enabled);
        }

        [Fact]
        public void A_started_activity_returns_its_result_and_the_lifecycle_runs_in_order()
        {
            var main = Start<MainTestActivity>();
            main.StartActivityForResult(new Intent(main, typeof(PickTestActivity)), 5);
            MainLoop.Drain();
            var pick = Assert.IsType<PickTestActivity>(Device.Top);

            pick.SetResult(Result.Ok, new Intent().PutExtra("pick", "b"));
            pick.Finish();
            MainLoop.Drain();

            Assert.Same(main, Device.Top);
            Assert.Equal("5 Ok b", main.FindViewById<TextView>(Resource.Id.t_label).Text);
            // Starting pick pauses main before pick is created and stops main after. On finish,
            // main restarts and receives the result before it resumes, and pick is destroyed only
            // after that.
            Assert.Equal(new[] { "main create", "main start", "main resume", "main pause", "pick create", "main stop", "main start", "main result", "main resume", "pick destroy" }, Events);
        }

        [Fact]
        public void A_list_binds_every_item_and_a_fragment_shows_its_view()
        {
            var a = Start<MainTestActivity>();
            // A layout pass is run so that, when they are read below, the list has bound its
            // holders and the frame holds the fragment's view.
            Device.LayoutPass();

            var list = a.FindViewById<RecyclerView>(Resource.Id.t_list);
            Assert.Equal(new[] { "one", "two", "three" }, list.Holders.Select(h => ((TextView)h.ItemView).Text));
            var frame = a.FindViewById<FrameLayout>(Resource.Id.t_frame);
            Assert.Equal("In a fragment", ((TextView)frame.GetChildAt(0)).Text);
        }

        [Activity(MainLauncher = true)]
        public class MainTestActivity : AppCompatActivity
        {
            protected override void OnCreate(Bundle savedInstanceState)
            {
                base.OnCreate(savedInstanceState);
                Events.Add("main create");
                SetContentView(Resource.Layout.t_main);
                var button = FindViewById<Button>(Resource.Id.t_button);
                button.Click += (s, e) =>
                {
                    button.Enabled = false;
                    RunOnUiThread(() => FindViewById<TextView>(Resource.Id.t_label).Text = "Hi " + FindViewById<EditText>(Resource.Id.t_input).Text);
                };
                var list = FindViewById<RecyclerView>(Resource.Id.t_list);
                list.SetLayoutManager(new LinearLayoutManager(this));
                list.SetAdapter(new WordAdapter(new[] { "one", "two", "three" }));
                // The fragment's view goes into the t_frame FrameLayout, replacing anything there,
                // and the fourth test reads it as the frame's first child.
                SupportFragmentManager.BeginTransaction().Replace(Resource.Id.t_frame, new TextFragment()).Commit();
            }

            protected override void OnStart() { base.OnStart(); Events.Add("main start"); }
            protected override void OnResume() { base.OnResume(); Events.Add("main resume"); }
            protected override void OnPause() { base.OnPause(); Events.Add("main pause"); }
            protected override void OnStop() { base.OnStop(); Events.Add("main stop"); }

            protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
            {
                Events.Add("main result");
                // data may be null when a result comes back without an intent, and then the label
                // ends with an empty word.
                FindViewById<TextView>(Resource.Id.t_label).Text = $"{requestCode} {resultCode} {data?.GetStringExtra("pick")}";
            }
        }

        public class PickTestActivity : AppCompatActivity
        {
            protected override void OnCreate(Bundle savedInstanceState) { base.OnCreate(savedInstanceState); Events.Add("pick create"); }
            protected override void OnDestroy() { base.OnDestroy(); Events.Add("pick destroy"); }
        }

        public class TextFragment : Fragment
        {
            /// <summary>
            /// With attachToRoot false, the inflated TextView is returned without being added to
            /// container, and the fragment manager does the adding.
            /// </summary>
            public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) =>
                inflater.Inflate(Resource.Layout.t_fragment, container, false);
        }

        private class WordAdapter : RecyclerView.Adapter
        {
            private readonly string[] _words;
            public WordAdapter(string[] words) { _words = words; }
            public override int ItemCount => _words.Length;
            /// <summary>
            /// Each row is the t_row TextView itself, with no wrapper, which is why binding here
            /// and the test above cast ItemView straight to TextView.
            /// </summary>
            public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType) =>
                new WordHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.t_row, parent, false));
            public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position) => ((TextView)holder.ItemView).Text = _words[position];
        }

        private class WordHolder : RecyclerView.ViewHolder
        {
            public WordHolder(View itemView) : base(itemView) { }
        }
    }
}
