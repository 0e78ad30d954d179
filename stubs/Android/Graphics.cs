// Stand-in for Android.Graphics, Android.Graphics.Drawables, Android.Media, Android.Speech.Tts,
// Android.Text(.Format/.Style) and Android.Webkit (Mono.Android): colours are real ARGB values;
// bitmaps and drawables are blank placeholders (a bitmap file written by Compress is a 1x1 PNG);
// speech is printed as a "speech:" line; a WebView keeps the HTML it was given.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Android.Runtime;

namespace Android.Graphics
{
    /// <summary>
    /// Color wraps one ARGB int and prints it as eight hex digits. Bitmaps carry only a size, at
    /// least one pixel per side, and the factory, thumbnail and rotation helpers compute that size
    /// without reading any pixels. Layout splits text into 40-character lines. WebView keeps
    /// decoded HTML and posts its page-finished callback to MainLoop.
    /// </summary>
    public struct Color
    {
        private readonly int _argb;

        public Color(int argb) { _argb = argb; }

        public int ToArgb() => _argb;

        public static Color Transparent => new Color(0);
        public static Color White => new Color(unchecked((int)0xFFFFFFFF));
        public static Color Black => new Color(unchecked((int)0xFF000000));

        public static Color ParseColor(string colorString)
        {
            var norm = ResTable.NormalizeColor(colorString?.Trim()) ?? throw new ArgumentException("Unknown color: " + colorString);
            return new Color(unchecked((int)uint.Parse(norm.Substring(1), NumberStyles.HexNumber)));
        }

        public override string ToString() => "#" + ((uint)_argb).ToString("X8");
    }

    public class Rect : Java.Lang.Object
    {
        public Rect() { }
        /// <summary>
        /// Defaults to a 1080x1920 rectangle, unlike Android, where a new Rect is all zeros.
        /// </summary>
        public int Left, Top, Right = 1080, Bottom = 1920;
    }

    public class Matrix : Java.Lang.Object
    {
        public float Rotation { get; private set; }
        public bool PostRotate(float degrees) { Rotation += degrees; return true; }
    }

    public sealed class Bitmap : Java.Lang.Object
    {
        internal static readonly byte[] BlankPng = Convert.FromBase64String(
            "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8BQDwAEhQGAhKmMIQAAAABJRU5ErkJggg==");

        /// <summary>
        /// Sizes below one become one, whereas Android's CreateBitmap throws for a zero or negative
        /// width or height.
        /// </summary>
        internal Bitmap(int width, int height) { Width = Math.Max(1, width); Height = Math.Max(1, height); }

        public int Width { get; }
        public int Height { get; }
        public bool IsRecycled { get; private set; }
        public void Recycle() => IsRecycled = true;

        /// <summary>
        /// The format and quality are ignored, so even a JPEG request writes the PNG bytes.
        /// </summary>
        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            stream.Write(BlankPng, 0, BlankPng.Length);
            return true;
        }

        /// <summary>
        /// Only the size follows the matrix: a rotation of 90, 270 or -90 degrees swaps the sides
        /// (Math.Abs(270 % 180) is 90), and any other angle keeps them, unlike Android, which sizes
        /// the result to the rotated bounds.
        /// </summary>
        public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height, Matrix m, bool filter) =>
            m != null && Math.Abs(m.Rotation % 180) == 90 ? new Bitmap(height, width) : new Bitmap(width, height);

        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter) => new Bitmap(dstWidth, dstHeight);

        public static Bitmap CreateBitmap(int width, int height, Config config) => new Bitmap(width, height);

        public System.Threading.Tasks.Task<bool> CompressAsync(CompressFormat format, int quality, Stream stream) =>
            System.Threading.Tasks.Task.FromResult(Compress(format, quality, stream));

        public sealed class Config : Java.Lang.Object
        {
            private Config() { }
            public static Config Argb8888 { get; } = new Config();
        }

        public sealed class CompressFormat : Java.Lang.Object
        {
            private CompressFormat() { }
            public static CompressFormat Jpeg { get; } = new CompressFormat();
            public static CompressFormat Png { get; } = new CompressFormat();
        }
    }

    /// <summary>Drawing on a canvas changes nothing: bitmaps are blank placeholders.</summary>
    public class Canvas : Java.Lang.Object
    {
        public Canvas(Bitmap bitmap) { }
        public void DrawColor(Color color) { }
        public void DrawBitmap(Bitmap bitmap, Rect src, Rect dst, Paint paint) { }
        public void DrawLine(float startX, float startY, float stopX, float stopY, Paint paint) { }
        public void DrawPoint(float x, float y, Paint paint) { }
        public void DrawRect(float left, float top, float right, float bottom, Paint paint) { }
    }

    public class Paint : Java.Lang.Object
    {
        public Color Color { get; set; }
        public float StrokeWidth { get; set; }
        public bool AntiAlias { get; set; }
        public void SetStyle(Style style) => CurrentStyle = style;
        public Style CurrentStyle { get; private set; }

        public sealed class Style : Java.Lang.Object
        {
            private Style() { }
            public static Style Stroke { get; } = new Style();
        }
    }

    public static class BitmapFactory
    {
        /// <summary>Any existing file decodes to a blank 640x480 bitmap.</summary>
        public static Bitmap DecodeFile(string pathName) => DecodeFile(pathName, null);

        public static Bitmap DecodeFile(string pathName, Options opts)
        {
            if (pathName == null || !File.Exists(pathName)) return null;
            if (opts != null)
            {
                opts.OutWidth = 640;
                opts.OutHeight = 480;
                if (opts.InJustDecodeBounds) return null;
                // The sample size divides exactly, so 3 gives 213x160, whereas Android rounds it
                // down to a power of two.
                var s = Math.Max(1, opts.InSampleSize);
                return new Bitmap(640 / s, 480 / s);
            }
            return new Bitmap(640, 480);
        }

        public class Options : Java.Lang.Object
        {
            public bool InJustDecodeBounds { get; set; }
            public int InSampleSize { get; set; }
            public int OutWidth { get; internal set; }
            public int OutHeight { get; internal set; }
        }
    }
}

namespace Android.Graphics.Drawables
{
    /// <summary>A blank placeholder that remembers which resource it came from.</summary>
    public class Drawable : Java.Lang.Object
    {
        internal string Name { get; set; }
        internal int Alpha { get; private set; } = 255;
        internal int? ColorFilter { get; set; }

        internal static Drawable Of(int id) => new Drawable { Name = ResTable.Name("drawable", id) ?? ResTable.Name("mipmap", id) ?? id.ToString(CultureInfo.InvariantCulture) };

        public void SetAlpha(int alpha) => Alpha = alpha;
        public void ClearColorFilter() => ColorFilter = null;
        public void SetColorFilter(int color, PorterDuff.Mode mode) => ColorFilter = color;
        public virtual Drawable Mutate() => this;
        public override string ToString() => Name ?? "drawable";
    }

    public class BitmapDrawable : Drawable
    {
        public BitmapDrawable(Android.Content.Res.Resources res, Android.Graphics.Bitmap bitmap) { Bitmap = bitmap; Name = $"bitmap {bitmap?.Width}x{bitmap?.Height}"; }
        public Android.Graphics.Bitmap Bitmap { get; }
    }
}

namespace Android.Graphics
{
    public static class PorterDuff
    {
        public sealed class Mode : Java.Lang.Object
        {
            private Mode() { }
            public static Mode SrcIn { get; } = new Mode();
        }
    }
}

namespace Android.Media
{
    public enum Orientation { Rotate180 = 3, Rotate90 = 6, Rotate270 = 8 }

    public class ExifInterface : Java.Lang.Object
    {
        public const string TagOrientation = "Orientation";
        public ExifInterface(string filename) { }
        /// <summary>
        /// The file is never read, so the default always comes back, unlike Android, which returns
        /// the stored tag value.
        /// </summary>
        public int GetAttributeInt(string tag, int defaultValue) => defaultValue;
    }

    public static class ThumbnailUtils
    {
        public static Android.Graphics.Bitmap CreateVideoThumbnail(string filePath, Android.Provider.ThumbnailKind kind) =>
            File.Exists(filePath) ? new Android.Graphics.Bitmap(512, 384) : null;

        /// <summary>The centre of the source, scaled to exactly width x height.</summary>
        public static Android.Graphics.Bitmap ExtractThumbnail(Android.Graphics.Bitmap source, int width, int height) =>
            source == null ? null : new Android.Graphics.Bitmap(width, height);
    }
}

namespace Android.Speech.Tts
{
    public enum OperationResult { Success = 0 }

    public enum QueueMode { Add = 1 }

    /// <summary>Speech is printed as "speech: TEXT"; initialisation succeeds.</summary>
    public class TextToSpeech : Java.Lang.Object
    {
        public interface IOnInitListener
        {
            void OnInit([GeneratedEnum] OperationResult status);
        }

        public TextToSpeech(Android.Content.Context context, IOnInitListener listener)
        {
            MainLoop.Post(() => listener?.OnInit(OperationResult.Success));
        }

        public bool IsSpeaking => false;

        public OperationResult Speak(string text, QueueMode queueMode, Android.OS.Bundle @params, string utteranceId)
        {
            Device.Out("speech: " + text);
            return OperationResult.Success;
        }

        public OperationResult PlaySilentUtterance(long durationInMs, QueueMode queueMode, string utteranceId) => OperationResult.Success;
        public OperationResult Stop() => OperationResult.Success;
        public void Shutdown() { }
    }
}

namespace Android.Text
{
    public interface IInputFilter { }

    public class InputFilterLengthFilter : Java.Lang.Object, IInputFilter
    {
        public InputFilterLengthFilter(int max) { Max = max; }
        public int Max { get; }
    }

    public enum SpanTypes { ExclusiveExclusive = 33 }

    public class SpannableString : Java.Lang.Object, Java.Lang.ICharSequence
    {
        private readonly string _text;
        public SpannableString(string text) { _text = text ?? ""; }
        public int Length() => _text.Length;
        /// <summary>
        /// Spans are dropped, unlike Android, which keeps them for styling.
        /// </summary>
        public void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags) { }
        public override string ToString() => _text;
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(string text, int start, int before, int after) { Text = text; Start = start; BeforeCount = before; AfterCount = after; }
        public System.Collections.Generic.IEnumerable<char> Text { get; }
        public int Start { get; }
        public int BeforeCount { get; }
        public int AfterCount { get; }
    }

    public class AfterTextChangedEventArgs : EventArgs
    {
        public AfterTextChangedEventArgs(IEditable editable) { Editable = editable; }
        public IEditable Editable { get; }
    }

    public interface IEditable : Java.Lang.ICharSequence
    {
    }

    /// <summary>The text's lines: a line breaks at a newline or after CharsPerLine characters.</summary>
    public class Layout : Java.Lang.Object
    {
        internal const int CharsPerLine = 40;
        private readonly int[] _starts;
        private readonly int[] _lengths;
        private readonly int _maxLines;

        internal Layout(string text, int maxLines)
        {
            _maxLines = maxLines;
            var starts = new System.Collections.Generic.List<int>();
            var lengths = new System.Collections.Generic.List<int>();
            var pos = 0;
            foreach (var para in (text ?? "").Split('\n'))
            {
                var p = 0;
                do
                {
                    var len = Math.Min(CharsPerLine, para.Length - p);
                    starts.Add(pos + p);
                    lengths.Add(len);
                    p += len;
                } while (p < para.Length);
                pos += para.Length + 1;
            }
            _starts = starts.ToArray();
            _lengths = lengths.ToArray();
        }

        public int LineCount => Math.Min(_starts.Length, _maxLines);
        public int GetLineStart(int line) => line < _starts.Length ? _starts[line] : 0;
        public int GetEllipsisCount(int line) =>
            line == LineCount - 1 && _starts.Length > LineCount ? Math.Max(1, _lengths[line] / 4) : 0;
        public int GetEllipsisStart(int line) => GetEllipsisCount(line) > 0 ? _lengths[line] - GetEllipsisCount(line) : 0;
    }
}

namespace Android.Text.Format
{
    public static class DateFormat
    {
        /// <summary>
        /// Always true, unlike Android, where it follows the device's time format setting.
        /// </summary>
        public static bool Is24HourFormat(Android.Content.Context context) => true;
    }
}

namespace Android.Text.Style
{
    public class ForegroundColorSpan : Java.Lang.Object
    {
        public ForegroundColorSpan(Android.Graphics.Color color) { }
    }

    public class UnderlineSpan : Java.Lang.Object
    {
        public UnderlineSpan() { }
    }
}

namespace Android.Webkit
{
    public class MimeTypeMap : Java.Lang.Object
    {
        public static MimeTypeMap Singleton { get; } = new MimeTypeMap();

        public string GetMimeTypeFromExtension(string extension)
        {
            switch ((extension ?? "").ToLowerInvariant())
            {
                case "pdf": return "application/pdf";
                case "jpg": case "jpeg": return "image/jpeg";
                case "png": return "image/png";
                case "mp4": return "video/mp4";
                case "txt": return "text/plain";
                case "htm": case "html": return "text/html";
                case "doc": return "application/msword";
                case "docx": return "application/vnd.openxmlformats-officedocument.wordprocessingml.document";
                case "xls": return "application/vnd.ms-excel";
                case "xlsx": return "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
                default: return null;
            }
        }
    }

    public class WebSettings : Java.Lang.Object
    {
        public int DefaultFontSize { get; set; } = 16;
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual void OnPageFinished(WebView view, string url) { }
    }

    /// <summary>Keeps the HTML it loads; its text (tags stripped) is what `show` prints.</summary>
    public class WebView : Android.Views.ViewGroup
    {
        private WebViewClient _client;

        public WebView(Android.Content.Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }

        public WebSettings Settings { get; } = new WebSettings();
        public int ContentHeight => Math.Max(1, PlainText.Length / Android.Text.Layout.CharsPerLine + 1) * 20;
        internal string Html { get; private set; }

        internal string PlainText =>
            System.Net.WebUtility.HtmlDecode(System.Text.RegularExpressions.Regex.Replace(
                System.Text.RegularExpressions.Regex.Replace(Html ?? "", "<(script|style)[^>]*>.*?</\\1>", "", System.Text.RegularExpressions.RegexOptions.Singleline | System.Text.RegularExpressions.RegexOptions.IgnoreCase),
                "<[^>]+>", " ")).Trim();

        public void SetWebViewClient(WebViewClient client) => _client = client;

        public void LoadData(string data, string mimeType, string encoding)
        {
            Html = encoding == "base64" ? System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(data)) : data;
            MainLoop.Post(() => _client?.OnPageFinished(this, "data:"));
        }
    }
}
