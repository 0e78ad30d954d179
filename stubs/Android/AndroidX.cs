// Stand-in for AndroidX AppCompat, Core, RecyclerView and SwipeRefreshLayout (Xamarin.AndroidX.*):
// AppCompatActivity with its action bar, the AppCompat AlertDialog, permission checks (granted
// unless named in ANDROID_DENIED_PERMISSIONS), notification builders, resource helpers, and a
// RecyclerView that creates and binds one view holder per item on each layout pass.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace AndroidX.AppCompat.App
{
    public class ActionBar : Java.Lang.Object
    {
        internal ActionBar() { }
        public string Title { get; set; }
        internal bool HomeAsUp { get; private set; }
        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) => HomeAsUp = showHomeAsUp;
        /// <summary>
        /// This call and SetHomeAsUpIndicator are ignored in this stub; AndroidX applies them to
        /// the action bar's home button.
        /// </summary>
        public void SetHomeButtonEnabled(bool enabled) { }
        public void SetHomeAsUpIndicator(int resId) { }
    }

    public class AppCompatActivity : AndroidX.Fragment.App.FragmentActivity
    {
        public AppCompatActivity() { }

        public ActionBar SupportActionBar { get; } = new ActionBar();
        internal AndroidX.AppCompat.Widget.Toolbar Toolbar { get; private set; }

        /// <summary>
        /// Only keeps the toolbar in this stub, and SupportActionBar stays a separate fixed object
        /// whose Title never reaches the toolbar, unlike AndroidX, which wraps the toolbar as the
        /// action bar.
        /// </summary>
        public void SetSupportActionBar(AndroidX.AppCompat.Widget.Toolbar toolbar) => Toolbar = toolbar;
    }

    public class AlertDialog : Android.App.AlertDialog
    {
        internal AlertDialog(AlertSpec spec) : base(spec) { }

        public new class Builder : Java.Lang.Object
        {
            private readonly AlertSpec _spec = new AlertSpec();

            public Builder(Context context) { _spec.Context = context; }

            public Builder SetTitle(string title) { _spec.Title = title; return this; }
            public Builder SetMessage(string message) { _spec.Message = message; return this; }
            public Builder SetCancelable(bool cancelable) { _spec.Cancelable = cancelable; return this; }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { _spec.SetButton(DialogButtonType.Positive, text, handler); return this; }
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { _spec.SetButton(DialogButtonType.Negative, text, handler); return this; }
            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) { _spec.SetButton(DialogButtonType.Neutral, text, handler); return this; }
            public AlertDialog Create() => new AlertDialog(_spec);
        }
    }
}

namespace AndroidX.AppCompat.Widget
{
    public class Toolbar : Android.Views.ViewGroup
    {
        public Toolbar(Context context, IAttributeSet attrs) : base(context, attrs) { }

        /// <summary>
        /// Ignored in this stub; AndroidX sets the title text colour.
        /// </summary>
        public void SetTitleTextColor(int color) { }
    }
}

namespace AndroidX.Core.App
{
    public static class ActivityCompat
    {
        /// <summary>Granted unless listed in ANDROID_DENIED_PERMISSIONS; OnRequestPermissionsResult follows on the main queue.</summary>
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode) =>
            Device.GrantPermissions(activity, null, permissions, requestCode);
    }

    public static class NotificationCompat
    {
        public class Builder : Java.Lang.Object
        {
            private readonly Notification _notification = new Notification();

            /// <summary>
            /// The context and channel ID are ignored in this stub, as are auto-cancel, number and
            /// small icon below; AndroidX puts them on the built notification.
            /// </summary>
            public Builder(Context context, string channelId) { }

            public Builder SetAutoCancel(bool autoCancel) => this;
            public Builder SetContentIntent(PendingIntent intent) { _notification.ContentIntent = intent; return this; }
            public Builder SetContentText(string text) { _notification.Text = text; return this; }
            public Builder SetContentTitle(string title) { _notification.Title = title; return this; }
            public Builder SetNumber(int number) => this;
            public Builder SetSmallIcon(int icon) => this;
            /// <summary>
            /// Returns the same Notification object on every call in this stub, whereas AndroidX
            /// builds a new one each time.
            /// </summary>
            public Notification Build() => _notification;
        }
    }

    public class NotificationManagerCompat : Java.Lang.Object
    {
        private NotificationManagerCompat() { }
        public static NotificationManagerCompat From(Context context) => new NotificationManagerCompat();

        /// <summary>Prints "notification: TITLE: TEXT".</summary>
        public void Notify(int id, Notification notification) => Device.Notify(id, notification);
    }
}

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        public static ColorStateList GetColorStateList(Context context, int id) => context.GetColorStateList(id);
        public static int GetColor(Context context, int id) => ResTable.ColorArgb(id);
        public static Drawable GetDrawable(Context context, int id) => Drawable.Of(id);
        public static Permission CheckSelfPermission(Context context, string permission) => Device.PermissionOf(permission);
    }

    public class FileProvider : Java.Lang.Object
    {
        /// <summary>A file: URI of the file (no content provider here).</summary>
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file) => Android.Net.Uri.FromFile(file);
    }
}

namespace AndroidX.Core.Content.Resources
{
    public static class ResourcesCompat
    {
        public static Drawable GetDrawable(Android.Content.Res.Resources res, int id, Android.Content.Res.Resources.Theme theme) => Drawable.Of(id);
        public static int GetColor(Android.Content.Res.Resources res, int id, Android.Content.Res.Resources.Theme theme) => ResTable.ColorArgb(id);
    }
}

namespace AndroidX.Core.Graphics.Drawable
{
    /// <summary>A bitmap drawn with rounded corners (CornerRadius in pixels) or as a circle.</summary>
    public class RoundedBitmapDrawable : Android.Graphics.Drawables.BitmapDrawable
    {
        internal RoundedBitmapDrawable(Resources res, Android.Graphics.Bitmap bitmap) : base(res, bitmap) { }
        public float CornerRadius { get; set; }
    }

    public static class RoundedBitmapDrawableFactory
    {
        public static RoundedBitmapDrawable Create(Resources res, Android.Graphics.Bitmap src) => new RoundedBitmapDrawable(res, src);
    }
}

namespace AndroidX.Core.View
{
    public static class ViewCompat
    {
        public static void SetBackgroundTintList(Android.Views.View view, ColorStateList tint) => view.BackgroundTintList = tint;
    }
}

namespace AndroidX.RecyclerView.Widget
{
    /// <summary>Lays out every item (no recycling): one view holder per position, reused while its view type holds.</summary>
    public class RecyclerView : ViewGroup
    {
        private Adapter _adapter;
        private readonly List<ViewHolder> _holders = new List<ViewHolder>();
        private bool _dirty;

        public RecyclerView(Context context) : base(context) { }
        public RecyclerView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public bool HasFixedSize { get; set; }
        private LayoutManager _layoutManager;

        public void SetAdapter(Adapter adapter)
        {
            if (_adapter != null) _adapter.Changed -= MarkDirty;
            _adapter = adapter;
            if (_adapter != null) _adapter.Changed += MarkDirty;
            _holders.Clear();
            RemoveAllViews();
            MarkDirty();
        }

        public void SetLayoutManager(LayoutManager layout) { _layoutManager = layout; MarkDirty(); }
        public LayoutManager GetLayoutManager() => _layoutManager;

        internal IReadOnlyList<ViewHolder> Holders => _holders;

        private void MarkDirty()
        {
            _dirty = true;
            Device.RequestLayout();
        }

        /// <summary>Creates and binds the holders; run by the layout pass on the main thread.</summary>
        internal void LayoutItems()
        {
            if (!_dirty) return;
            _dirty = false;
            var count = _adapter == null || _layoutManager == null ? 0 : _adapter.ItemCount;
            for (var i = 0; i < count; i++)
            {
                var type = _adapter.GetItemViewType(i);
                var h = i < _holders.Count ? _holders[i] : null;
                if (h == null || h.ItemViewType != type)
                {
                    if (h != null) RemoveView(h.ItemView);
                    h = _adapter.OnCreateViewHolder(this, type);
                    h.ItemViewType = type;
                    h.ItemView.Parent?.RemoveView(h.ItemView);
                    if (i < _holders.Count) _holders[i] = h; else _holders.Add(h);
                    AddView(h.ItemView, Math.Min(i, ChildCount));
                }
                _adapter.OnBindViewHolder(h, i);
            }
            while (_holders.Count > count)
            {
                var h = _holders[_holders.Count - 1];
                _holders.RemoveAt(_holders.Count - 1);
                RemoveView(h.ItemView);
            }
        }

        public abstract class Adapter : Java.Lang.Object
        {
            internal event Action Changed;

            public abstract int ItemCount { get; }
            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);
            public abstract void OnBindViewHolder(ViewHolder holder, int position);
            public virtual int GetItemViewType(int position) => 0;

            public void NotifyDataSetChanged() => Changed?.Invoke();
        }

        public abstract class ViewHolder : Java.Lang.Object
        {
            protected ViewHolder(View itemView) { ItemView = itemView ?? throw new ArgumentNullException(nameof(itemView)); }

            public View ItemView { get; }
            public int ItemViewType { get; internal set; }
        }

        public abstract class LayoutManager : Java.Lang.Object { }
    }

    public class LinearLayoutManager : RecyclerView.LayoutManager
    {
        public const int Vertical = 1;

        public LinearLayoutManager(Context context) { }
        /// <summary>
        /// reverseLayout is ignored in this stub; AndroidX lays items out from the end when it is
        /// true.
        /// </summary>
        public LinearLayoutManager(Context context, int orientation, bool reverseLayout) { Orientation = orientation; }

        public int Orientation { get; set; } = Vertical;
    }

    public class GridLayoutManager : LinearLayoutManager
    {
        public GridLayoutManager(Context context, int spanCount) : base(context) { SpanCount = spanCount; }
        public GridLayoutManager(Context context, int spanCount, int orientation, bool reverseLayout) : base(context, orientation, reverseLayout) { SpanCount = spanCount; }

        public int SpanCount { get; set; }
    }
}

namespace AndroidX.SwipeRefreshLayout.Widget
{
    /// <summary>A tap on it (host command `tap`) is a pull to refresh.</summary>
    public class SwipeRefreshLayout : ViewGroup
    {
        private IOnRefreshListener _listener;

        public SwipeRefreshLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public interface IOnRefreshListener
        {
            void OnRefresh();
        }

        public bool Refreshing { get; set; }

        public void SetOnRefreshListener(IOnRefreshListener listener) => _listener = listener;

        internal void PullToRefresh()
        {
            Refreshing = true;
            _listener?.OnRefresh();
        }
    }
}
