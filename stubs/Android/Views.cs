// Stand-in for Android.Views, Android.Views.Animations and Android.Views.InputMethods (Mono.Android):
// a plain view tree that keeps its state (id, visibility, enabled, focus) and fires its listeners;
// LayoutInflater builds views from the app's layout XML (Platform/Inflater.cs); menus come from
// menu XML; animations end at once unless they repeat forever.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views.Animations;

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

    public enum OverScrollMode { Always = 0, Never = 2 }

    public enum MotionEventActions { Down = 0, Up = 1, Move = 2, Cancel = 3 }

    [Flags]
    public enum SoftInput { StateHidden = 0x2, StateAlwaysHidden = 0x3, AdjustResize = 0x10, AdjustPan = 0x20 }

    public class KeyEvent : Java.Lang.Object { }

    public class MotionEvent : Java.Lang.Object
    {
        public MotionEvent(MotionEventActions action) { Action = action; }
        public MotionEventActions Action { get; }
        /// <summary>A tap lands in the middle of the view.</summary>
        public float GetX() => 540f;
        /// <summary>
        /// GetX and GetY are fixed whatever the event, unlike Android, where they report where the
        /// pointer touched.
        /// </summary>
        public float GetY() => 24f;
    }

    public class View : Java.Lang.Object
    {
        private ViewStates _visibility;
        private bool _enabled = true;
        private ViewTreeObserver _observer;

        public View(Context context) { Context = context; }
        public View(Context context, IAttributeSet attrs) : this(context) { }
        public View(Context context, IAttributeSet attrs, int defStyleAttr) : this(context) { }

        public Context Context { get; }
        public int Id { get; set; } = -1;
        public ViewGroup Parent { get; internal set; }
        public Resources Resources => Context?.Resources ?? Resources.Instance;

        public ViewStates Visibility
        {
            get => _visibility;
            set { if (_visibility != value) { _visibility = value; Device.RequestLayout(); } }
        }

        public virtual bool Enabled { get => _enabled; set => _enabled = value; }
        public float Alpha { get; set; } = 1f;
        public string ContentDescription { get; set; }
        public bool HorizontalScrollBarEnabled { get; set; }
        public bool VerticalScrollBarEnabled { get; set; }
        public OverScrollMode OverScrollMode { get; set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public Drawable Background { get; set; }
        public ColorStateList BackgroundTintList { get; set; }
        public int ScrollX { get; private set; }
        public int ScrollY { get; private set; }
        /// <summary>
        /// Sizes are fixed (48 by 1080, top at 0) rather than measured by a layout pass as on
        /// Android; only ViewGroup overrides the height.
        /// </summary>
        public virtual int MeasuredHeight => 48;
        public int MeasuredWidth => 1080;
        public int Height => MeasuredHeight;
        public int Width => MeasuredWidth;
        public int Top => 0;
        public int Bottom => MeasuredHeight;
        /// <summary>
        /// Always null here, while Android gives an attached view its window's token.
        /// </summary>
        public Android.OS.IBinder WindowToken => null;
        internal Animation Animation { get; private set; }

        /// <summary>Shown on screen: visible itself and every parent visible.</summary>
        internal bool IsShown => Visibility == ViewStates.Visible && (Parent == null || Parent.IsShown);

        public event EventHandler Click;
        public event EventHandler<ScrollChangeEventArgs> ScrollChange;

        /// <summary>What a click does when no Click handler is set (a dialog button's own listener).</summary>
        internal Action DefaultClick { get; set; }
        internal bool HasClickHandlers => Click != null || DefaultClick != null;

        public bool PerformClick()
        {
            if (Click != null) { Click(this, EventArgs.Empty); return true; }
            if (DefaultClick != null) { DefaultClick(); return true; }
            return false;
        }

        public View FindViewById(int id) => FindViewTraversal(id);

        public T FindViewById<T>(int id) where T : View
        {
            var v = FindViewTraversal(id);
            if (v == null) return null;
            return v as T ?? throw new InvalidCastException(
                $"View '{ResTable.IdName(id) ?? id.ToString(CultureInfo.InvariantCulture)}' is a {v.GetType().FullName}, not a {typeof(T).FullName} (check the layout XML)");
        }

        /// <summary>
        /// Ids match through ResTable.SameId, so the values one name has in two Resource classes
        /// find the same view; Android compares the number exactly.
        /// </summary>
        internal virtual View FindViewTraversal(int id) => ResTable.SameId(Id, id) ? this : null;

        public ViewTreeObserver ViewTreeObserver =>
            (Context as Android.App.Activity)?.TreeObserver ?? (_observer ??= new ViewTreeObserver());

        public void SetBackgroundResource(int resid) => Background = Drawable.Of(resid);
        public void SetBackgroundColor(Android.Graphics.Color color) => Background = new Drawable { Name = color.ToString() };

        public void StartAnimation(Animation animation)
        {
            Animation = animation;
            animation?.Start(this);
        }

        public void ClearAnimation() { Animation?.Cancel(); Animation = null; }

        /// <summary>
        /// Always succeeds, where Android returns false for a view that is hidden or not focusable.
        /// </summary>
        public bool RequestFocus() { Device.Focused = this; return true; }
        public void ClearFocus() { if (Device.Focused == this) Device.Focused = null; }

        /// <summary>
        /// Android's onTouchEvent clicks a clickable view on the up event and consumes touches on
        /// disabled clickable views; this one never clicks and only reports whether an enabled view
        /// has a Click handler.
        /// </summary>
        public virtual bool OnTouchEvent(MotionEvent e) => Enabled && Click != null;

        /// <summary>A tap on a view without a click handler, as a touch down and up (drawing views).</summary>
        internal bool Touch() => OnTouchEvent(new MotionEvent(MotionEventActions.Down)) | OnTouchEvent(new MotionEvent(MotionEventActions.Up));

        public void ScrollTo(int x, int y)
        {
            var oldX = ScrollX; var oldY = ScrollY;
            // Negative offsets are clamped to 0, and ScrollChange fires even when nothing moved;
            // Android's View.scrollTo does neither.
            ScrollX = Math.Max(0, x); ScrollY = Math.Max(0, y);
            ScrollChange?.Invoke(this, new ScrollChangeEventArgs(ScrollX, ScrollY, oldX, oldY));
        }

        public void ScrollBy(int x, int y) => ScrollTo(ScrollX + x, ScrollY + y);

        /// <summary>
        /// Leaves outRect unchanged; Android fills it with the visible part of the window.
        /// </summary>
        public void GetWindowVisibleDisplayFrame(Android.Graphics.Rect outRect) { }

        public bool Post(Action action) { MainLoop.Post(action); return true; }

        /// <summary>
        /// Schedules no redraw, unlike Android, where invalidating leads to OnDraw.
        /// </summary>
        public void Invalidate() { }
        protected virtual void OnDraw(Android.Graphics.Canvas canvas) { }

        public class ScrollChangeEventArgs : EventArgs
        {
            public ScrollChangeEventArgs(int x, int y, int oldX, int oldY) { ScrollX = x; ScrollY = y; OldScrollX = oldX; OldScrollY = oldY; }
            public int ScrollX { get; }
            public int ScrollY { get; }
            public int OldScrollX { get; }
            public int OldScrollY { get; }
        }
    }

    public class ViewGroup : View
    {
        private readonly List<View> _children = new List<View>();

        public ViewGroup(Context context) : base(context) { }
        public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

        public int ChildCount => _children.Count;
        internal IReadOnlyList<View> Children => _children;
        public View GetChildAt(int index) => index >= 0 && index < _children.Count ? _children[index] : null;

        /// <summary>
        /// The height is the sum of the heights of the children that are not Gone, as in a vertical
        /// stack, whatever the group's own layout rules.
        /// </summary>
        public override int MeasuredHeight => _children.Where(c => c.Visibility != ViewStates.Gone).Sum(c => c.MeasuredHeight);

        public virtual void AddView(View child) => AddView(child, -1);

        public void AddView(View child, int index)
        {
            if (child.Parent != null) throw new InvalidOperationException("The specified child already has a parent. You must call removeView() on the child's parent first.");
            // An index past the end appends the child instead of throwing
            // IndexOutOfBoundsException as Android does.
            if (index < 0 || index > _children.Count) _children.Add(child); else _children.Insert(index, child);
            child.Parent = this;
            Device.RequestLayout();
        }

        public void RemoveView(View child)
        {
            if (_children.Remove(child)) { child.Parent = null; Device.RequestLayout(); }
        }

        public void RemoveAllViews()
        {
            foreach (var c in _children) c.Parent = null;
            _children.Clear();
            Device.RequestLayout();
        }

        internal override View FindViewTraversal(int id)
        {
            if (ResTable.SameId(Id, id)) return this;
            foreach (var c in _children)
            {
                var v = c.FindViewTraversal(id);
                if (v != null) return v;
            }
            return null;
        }

        public virtual bool OnInterceptTouchEvent(MotionEvent ev) => false;

        public class LayoutParams : Java.Lang.Object
        {
            public const int WrapContent = -2;
            public LayoutParams(int width, int height) { Width = width; Height = height; }
            public int Width { get; set; }
            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height) { }
            public int LeftMargin, TopMargin, RightMargin, BottomMargin;
            public void SetMargins(int left, int top, int right, int bottom) { LeftMargin = left; TopMargin = top; RightMargin = right; BottomMargin = bottom; }
        }
    }

    public class ViewTreeObserver : Java.Lang.Object
    {
        private readonly List<IOnGlobalLayoutListener> _listeners = new List<IOnGlobalLayoutListener>();

        public interface IOnGlobalLayoutListener
        {
            void OnGlobalLayout();
        }

        public void AddOnGlobalLayoutListener(IOnGlobalLayoutListener listener)
        {
            _listeners.Add(listener);
            Device.RequestLayout();
        }

        public void RemoveOnGlobalLayoutListener(IOnGlobalLayoutListener listener) => _listeners.Remove(listener);

        internal void DispatchGlobalLayout()
        {
            foreach (var l in _listeners.ToList()) l.OnGlobalLayout();
        }
    }

    public class LayoutInflater : Java.Lang.Object
    {
        /// <summary>Fragment manager that takes the &lt;fragment&gt; elements of the inflated XML.</summary>
        internal AndroidX.Fragment.App.FragmentManager FragmentManager { get; set; }

        internal LayoutInflater(Context context) { Context = context; }

        public Context Context { get; }

        public static LayoutInflater From(Context context) => new LayoutInflater(context);
        public static LayoutInflater FromContext(Context context) => new LayoutInflater(context);

        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        public View Inflate(int resource, ViewGroup root, bool attachToRoot) =>
            Inflater.Inflate(Context, resource, root, attachToRoot, FragmentManager ?? (Context as AndroidX.Fragment.App.FragmentActivity)?.SupportFragmentManager);
    }

    public interface IMenuItem
    {
        int ItemId { get; }
        bool IsVisible { get; }
        bool IsEnabled { get; }
        IMenuItem SetEnabled(bool enabled);
        IMenuItem SetVisible(bool visible);
        IMenuItem SetTitle(string title);
    }

    public interface IMenu
    {
        IMenuItem FindItem(int id);
        IMenuItem Add(int groupId, int itemId, int order, string title);
    }

    internal sealed class Menu : Java.Lang.Object, IMenu
    {
        internal readonly List<MenuItem> Items = new List<MenuItem>();
        public IMenuItem FindItem(int id) => Items.FirstOrDefault(i => ResTable.SameId(i.ItemId, id));
        /// <summary>
        /// groupId and order are ignored and items stay in insertion order; Android sorts them by
        /// order.
        /// </summary>
        public IMenuItem Add(int groupId, int itemId, int order, string title)
        {
            var item = new MenuItem(itemId) { Title = title };
            Items.Add(item);
            return item;
        }
    }

    internal sealed class MenuItem : Java.Lang.Object, IMenuItem
    {
        public MenuItem(int id) { ItemId = id; }
        public int ItemId { get; }
        public string Title { get; set; }
        public bool IsVisible { get; private set; } = true;
        public bool IsEnabled { get; private set; } = true;
        public IMenuItem SetEnabled(bool enabled) { IsEnabled = enabled; return this; }
        public IMenuItem SetVisible(bool visible) { IsVisible = visible; return this; }
        public IMenuItem SetTitle(string title) { Title = title; return this; }
    }

    public class MenuInflater : Java.Lang.Object
    {
        internal MenuInflater() { }

        /// <summary>Adds the &lt;item&gt; elements of menu/NAME.xml (android:id, android:title, android:visible, android:enabled).</summary>
        public void Inflate(int menuRes, IMenu menu)
        {
            // Items of submenus come out flattened into the one menu, where Android builds a
            // submenu for them.
            foreach (var e in ResTable.Xml("menu", menuRes).Descendants().Where(x => x.Name.LocalName == "item"))
            {
                var idAttr = (string)e.Attribute(ResTable.AndroidNs + "id");
                var id = idAttr == null ? 0 : ResTable.Id("id", idAttr.Substring(idAttr.IndexOf('/') + 1));
                var item = menu.Add(0, id, 0, ResTable.Resolve((string)e.Attribute(ResTable.AndroidNs + "title")));
                if ((string)e.Attribute(ResTable.AndroidNs + "visible") == "false") item.SetVisible(false);
                if ((string)e.Attribute(ResTable.AndroidNs + "enabled") == "false") item.SetEnabled(false);
            }
        }
    }
}

namespace Android.Views.Animations
{
    public class Animation : Java.Lang.Object
    {
        private IAnimationListener _listener;
        private bool _running;

        public interface IAnimationListener
        {
            void OnAnimationStart(Animation animation);
            void OnAnimationEnd(Animation animation);
            void OnAnimationRepeat(Animation animation);
        }

        public long Duration { get; set; }
        public int RepeatCount { get; set; }
        internal string Name { get; set; }

        public void SetAnimationListener(IAnimationListener listener) => _listener = listener;

        internal void Start(View view)
        {
            _running = true;
            _listener?.OnAnimationStart(this);
            // A forever-repeating animation never ends, and OnAnimationRepeat is never called; a
            // finite repeat count still ends after a single run.
            if (RepeatCount < 0) return;
            // The end fires after at most one second however long Duration is, where Android runs
            // the full duration.
            MainLoop.Post(() =>
            {
                if (!_running) return;
                _running = false;
                _listener?.OnAnimationEnd(this);
            }, Math.Min(Duration, 1000));
        }

        /// <summary>
        /// Cancelling only stops the pending end, so OnAnimationEnd is not called; Android's cancel
        /// reports the end to the listener.
        /// </summary>
        public void Cancel() => _running = false;
    }

    public static class AnimationUtils
    {
        /// <summary>Reads android:duration and android:repeatCount ("infinite" = forever) from anim/NAME.xml.</summary>
        public static Animation LoadAnimation(Context context, int id)
        {
            var anim = new Animation { Name = ResTable.Name("anim", id) };
            // An unknown id or a missing anim file gives an animation of duration 0 instead of the
            // Resources.NotFoundException Android throws.
            var xml = anim.Name == null ? null : ResTable.Xml("anim", anim.Name, false);
            if (xml != null)
            {
                foreach (var e in xml.DescendantsAndSelf())
                {
                    if (long.TryParse((string)e.Attribute(ResTable.AndroidNs + "duration"), out var d)) anim.Duration = Math.Max(anim.Duration, d);
                    var rc = (string)e.Attribute(ResTable.AndroidNs + "repeatCount");
                    if (rc == "infinite" || rc == "-1") anim.RepeatCount = -1;
                }
            }
            return anim;
        }
    }
}

namespace Android.Views.InputMethods
{
    public enum ImeAction { Go = 2, Search = 3, Send = 4, Next = 5, Done = 6 }

    [Flags]
    public enum ShowFlags { Implicit = 1, Forced = 2 }

    [Flags]
    public enum HideSoftInputFlags { None = 0 }

    /// <summary>No keyboard: showing and hiding only succeed.</summary>
    public class InputMethodManager : Java.Lang.Object
    {
        internal InputMethodManager() { }
        public bool ShowSoftInput(View view, ShowFlags flags) => true;
        public bool HideSoftInputFromWindow(Android.OS.IBinder windowToken, HideSoftInputFlags flags) => true;
    }
}

namespace Android.OS
{
    public interface IBinder { }
}
