// Stand-in for Android.Widget (Mono.Android): text views keep text/hint and fire TextChanged,
// AfterTextChanged and EditorAction; compound buttons keep Checked and fire CheckedChange;
// ListView asks its adapter for every item's view; Toast prints a "toast:" line.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;

namespace Android.Widget
{
    /// <summary>
    /// Views keep their state in plain fields and raise events straight from their setters; where a
    /// member acts otherwise than on Android, its comment says so.
    /// </summary>
    public class TextView : View
    {
        private string _text = "";
        private int _maxLines = int.MaxValue;
        private IOnEditorActionListener _editorListener;

        public TextView(Context context) : base(context) { }
        public TextView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public interface IOnEditorActionListener
        {
            bool OnEditorAction(TextView v, [GeneratedEnum] ImeAction actionId, KeyEvent e);
        }

        public class EditorActionEventArgs : EventArgs
        {
            public EditorActionEventArgs(bool handled, ImeAction actionId, KeyEvent e) { Handled = handled; ActionId = actionId; Event = e; }
            public bool Handled { get; set; }
            public ImeAction ActionId { get; }
            public KeyEvent Event { get; }
        }

        public event EventHandler<TextChangedEventArgs> TextChanged;
        public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged;
        public event EventHandler<EditorActionEventArgs> EditorAction;

        public string Text
        {
            get => _text;
            set
            {
                var old = _text;
                _text = ApplyFilters(value ?? "");
                TextFormattedValue = null;
                // Android also raises BeforeTextChanged and reports the changed range; here the
                // whole old text always counts as replaced from position 0.
                TextChanged?.Invoke(this, new TextChangedEventArgs(_text, 0, old.Length, _text.Length));
                AfterTextChanged?.Invoke(this, new AfterTextChangedEventArgs(new Editable(_text)));
            }
        }

        internal Java.Lang.ICharSequence TextFormattedValue { get; private set; }

        public Java.Lang.ICharSequence TextFormatted
        {
            get => TextFormattedValue ?? new Editable(_text);
            set { Text = value?.ToString(); TextFormattedValue = value; }
        }

        public string Hint { get; set; }
        public ImeAction ImeOptions { get; set; } = ImeAction.Done;
        public int MaxLines => _maxLines;
        /// <summary>
        /// A fixed value here; Android derives line height from the font.
        /// </summary>
        public int LineHeight => 20;
        public Layout Layout => new Layout(_text, _maxLines);
        public override int MeasuredHeight => Layout.LineCount * LineHeight;
        internal IInputFilter[] Filters { get; private set; } = new IInputFilter[0];
        internal ColorStateList TextColors { get; private set; }

        public int Length() => _text.Length;
        public void SetMaxLines(int maxLines) { _maxLines = maxLines; Device.RequestLayout(); }
        /// <summary>
        /// Unlike SetMaxLines, this makes no layout request, and it does not set the horizontal
        /// scrolling that Android's SetSingleLine turns on.
        /// </summary>
        public void SetSingleLine() => _maxLines = 1;
        public void SetFilters(IInputFilter[] filters) { Filters = filters ?? new IInputFilter[0]; }
        public void SetTextColor(Android.Graphics.Color color) => TextColors = new ColorStateList(color.ToArgb());
        public void SetTextColor(ColorStateList colors) => TextColors = colors;
        public void SetOnEditorActionListener(IOnEditorActionListener listener) => _editorListener = listener;
        public virtual bool OnPreDraw() => true;

        private string ApplyFilters(string text)
        {
            foreach (var f in Filters.OfType<InputFilterLengthFilter>())
                if (text.Length > f.Max) text = text.Substring(0, f.Max);
            return text;
        }

        /// <summary>The keyboard's action key (Done, Go, ...) pressed in this field.</summary>
        internal bool PerformEditorAction(ImeAction action)
        {
            if (_editorListener != null && _editorListener.OnEditorAction(this, action, null)) return true;
            if (EditorAction == null) return false;
            var args = new EditorActionEventArgs(true, action, null);
            EditorAction(this, args);
            return args.Handled;
        }

        private sealed class Editable : Java.Lang.Object, IEditable
        {
            private readonly string _text;
            public Editable(string text) { _text = text; }
            public override string ToString() => _text;
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public int SelectionStart { get; private set; }
        /// <summary>
        /// Clamps the index into 0 to Length, where Android throws IndexOutOfBoundsException for an
        /// index outside the text.
        /// </summary>
        public void SetSelection(int index) => SelectionStart = Math.Max(0, Math.Min(index, Length()));
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
        public Button(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class CompoundButton : Button
    {
        private bool _checked;

        public CompoundButton(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked) { IsChecked = isChecked; }
            public bool IsChecked { get; }
        }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public bool Checked
        {
            get => _checked;
            set
            {
                if (_checked == value) return;
                _checked = value;
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
            }
        }

        public void Toggle() => Checked = !Checked;
    }

    public class Switch : CompoundButton
    {
        public Switch(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class ImageView : View
    {
        public ImageView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public Drawable Drawable { get; private set; }

        public void SetImageResource(int resId) => Drawable = Drawable.Of(resId);
        public void SetImageDrawable(Drawable drawable) => Drawable = drawable;
        public void SetImageBitmap(Android.Graphics.Bitmap bitmap) => Drawable = bitmap == null ? null : new Drawable { Name = $"bitmap {bitmap.Width}x{bitmap.Height}" };
        /// <summary>
        /// Empty here; Android uses these to size and scale the image.
        /// </summary>
        public void SetAdjustViewBounds(bool adjustViewBounds) { }
        public void SetScaleType(ScaleType scaleType) { }
        /// <summary>
        /// Tints only the current drawable; Android's ImageView keeps the filter and applies it to
        /// drawables set later.
        /// </summary>
        public void SetColorFilter(Android.Graphics.Color color) { if (Drawable != null) Drawable.ColorFilter = color.ToArgb(); }

        public sealed class ScaleType : Java.Lang.Object
        {
            private ScaleType() { }
            public static ScaleType CenterInside { get; } = new ScaleType();
            public static ScaleType FitCenter { get; } = new ScaleType();
        }
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public Drawable IndeterminateDrawable { get; set; } = new Drawable { Name = "progress" };
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }
        public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public FrameLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
    }

    [Flags]
    public enum ShowDividers { None = 0, Middle = 2 }

    public enum Orientation { Horizontal = 0, Vertical = 1 }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
        public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public ShowDividers ShowDividers { get; set; }
        public Orientation Orientation { get; set; }
        /// <summary>
        /// Empty here; Android draws this divider between children.
        /// </summary>
        public void SetDividerDrawable(Drawable divider) { }
    }

    public enum LayoutRules
    {
        CenterVertical = 15
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            /// <summary>
            /// Ignored here, unlike Android, so the rule has no effect on placement.
            /// </summary>
            public void AddRule(LayoutRules verb) { }
        }
    }

    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ScrollView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

        /// <summary>
        /// Never intercepts and takes every touch without scrolling, unlike Android's ScrollView.
        /// </summary>
        public override bool OnInterceptTouchEvent(MotionEvent ev) => false;
        public override bool OnTouchEvent(MotionEvent e) => true;
    }

    public class DatePicker : FrameLayout
    {
        public DatePicker(Context context) : base(context) { }
        internal string Value { get; set; } = "";
    }

    public class TimePicker : FrameLayout
    {
        public TimePicker(Context context) : base(context) { }
        internal string Value { get; set; } = "";
    }

    public interface IListAdapter
    {
        int Count { get; }
        long GetItemId(int position);
        View GetView(int position, View convertView, ViewGroup parent);
    }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter
    {
        internal event Action Changed;
        public abstract int Count { get; }
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);
        public void NotifyDataSetChanged() => Changed?.Invoke();
    }

    public abstract class BaseAdapter<T> : BaseAdapter
    {
        public abstract T this[int position] { get; }
    }

    /// <summary>Shows one view per adapter item (no recycling); a tapped item becomes the checked one.</summary>
    public class ListView : ViewGroup
    {
        private IListAdapter _adapter;

        public ListView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public int CheckedItemPosition { get; private set; } = -1;

        public IListAdapter Adapter
        {
            get => _adapter;
            set
            {
                if (_adapter is BaseAdapter old) old.Changed -= Refresh;
                _adapter = value;
                if (_adapter is BaseAdapter b) b.Changed += Refresh;
                Refresh();
            }
        }

        public event EventHandler<AdapterView.ItemClickEventArgs> ItemClick;

        public void SetItemChecked(int position, bool value)
        {
            // Choice mode is ignored here; on Android the checked position stays invalid unless a
            // choice mode is set.
            if (value) CheckedItemPosition = position;
            else if (CheckedItemPosition == position) CheckedItemPosition = -1;
        }

        internal void Refresh()
        {
            RemoveAllViews();
            if (_adapter == null) return;
            for (var i = 0; i < _adapter.Count; i++)
            {
                var v = _adapter.GetView(i, null, this);
                if (v != null) { v.Parent?.RemoveView(v); AddView(v); }
            }
        }

        internal void PerformItemClick(int position)
        {
            CheckedItemPosition = position;
            ItemClick?.Invoke(this, new AdapterView.ItemClickEventArgs(this, GetChildAt(position), position, _adapter?.GetItemId(position) ?? position));
        }
    }

    public static class AdapterView
    {
        public interface IOnItemSelectedListener { }

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(View parent, View view, int position, long id) { Parent = parent; View = view; Position = position; Id = id; }
            public View Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }
    }

    public enum ToastLength { Short = 0, Long = 1 }

    public class Toast : Java.Lang.Object
    {
        private readonly string _text;
        private Toast(string text) { _text = text; }

        /// <summary>
        /// Context and duration are ignored.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);
        public void Show() => Device.Out("toast: " + _text);
    }
}
