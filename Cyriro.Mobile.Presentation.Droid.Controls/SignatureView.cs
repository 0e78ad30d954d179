/*
 * Records touch strokes as lists of points and repaints them all on each draw, so one routine,
 * DrawOn, serves both the screen and the exported bitmap. Down opens a new stroke, Move and Up
 * append to the last one, and every handled touch invalidates the view. The border paint's colour
 * is the shared state between methods: ShowValidationError switches it to the error colour, while
 * SetBorderColor, ClearCanvas and each new stroke put the normal colour back.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;

namespace Cyriro.Mobile.Presentation.Droid.Controls
{
    /// <summary>
    /// A canvas to sign (or draw) on with a finger, over an optional existing image. Each stroke
    /// raises DrawingStarted when it begins, then DrawingEnded and SignatureUpdated when it ends.
    /// </summary>
    public class SignatureView : View
    {
        /// <summary>
        /// Both widths are in pixels and are set on the stroke and border paints.
        /// </summary>
        private const float StrokeWidth = 6f;
        private const float BorderWidth = 4f;

        /// <summary>
        /// One inner list per stroke in touch order; a stroke is only created on Down together with
        /// its first point, so no inner list is ever empty.
        /// </summary>
        private readonly List<List<(float X, float Y)>> _strokes = new List<List<(float X, float Y)>>();
        private readonly Paint _strokePaint = new Paint { Color = Color.Black, StrokeWidth = StrokeWidth, AntiAlias = true };
        private readonly Paint _borderPaint = new Paint { Color = Color.Transparent, StrokeWidth = BorderWidth };
        /// <summary>
        /// Stays black until SetValidationErrorColor is called.
        /// </summary>
        private Color _validationErrorColor = Color.Black;
        /// <summary>
        /// Transparent until SetBorderColor is called, so by default no border is visible.
        /// </summary>
        private Color _borderColor = Color.Transparent;
        private Bitmap _existingSignature;

        public event EventHandler SignatureUpdated;
        public event EventHandler DrawingStarted;
        public event EventHandler DrawingEnded;

        public SignatureView(Context context) : base(context)
        {
            // Stroke style keeps DrawRect to an outline so the border does not fill over the
            // drawing.
            _strokePaint.SetStyle(Paint.Style.Stroke);
            _borderPaint.SetStyle(Paint.Style.Stroke);
        }

        /// <summary>
        /// Used when the view is inflated from layout XML; the attributes themselves are not read.
        /// </summary>
        public SignatureView(Context context, IAttributeSet attrs) : this(context)
        {
        }

        public void SetBorderColor(Color color)
        {
            _borderColor = color;
            _borderPaint.Color = color;
            Invalidate();
        }

        public void SetValidationErrorColor(Color color)
        {
            // No redraw here: the colour only takes effect at the next ShowValidationError.
            _validationErrorColor = color;
        }

        /// <summary>
        /// The border takes the validation error colour until the next stroke.
        /// </summary>
        public void ShowValidationError()
        {
            _borderPaint.Color = _validationErrorColor;
            Invalidate();
        }

        /// <summary>
        /// Shows a saved image (an earlier signature) under any new strokes.
        /// </summary>
        public void SetExistingSignature(Bitmap bitmap)
        {
            // When drawn, the bitmap is stretched to the view's full width and height, whatever
            // its own aspect ratio.
            _existingSignature = bitmap;
            Invalidate();
        }

        public void ClearCanvas()
        {
            _strokes.Clear();
            // The existing image goes too, so after a clear only a white canvas and the normal
            // border remain.
            _existingSignature = null;
            _borderPaint.Color = _borderColor;
            Invalidate();
        }

        /// <summary>
        /// The image as shown: the existing image, the strokes and the border, at the view's size.
        /// </summary>
        public Bitmap GetCanvasBitmap()
        {
            // Math.Max keeps the bitmap at least 1×1, because CreateBitmap rejects a zero size, as
            // the view has before layout.
            var bitmap = Bitmap.CreateBitmap(Math.Max(1, Width), Math.Max(1, Height), Bitmap.Config.Argb8888);
            DrawOn(new Canvas(bitmap));
            return bitmap;
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            // Returning false when disabled records nothing and leaves the touch to other views.
            if (!Enabled)
            {
                return false;
            }

            // GetX and GetY read the first pointer only.
            var point = (e.GetX(), e.GetY());
            switch (e.Action)
            {
                case MotionEventActions.Down:
                    _strokes.Add(new List<(float X, float Y)> { point });
                    _borderPaint.Color = _borderColor;
                    DrawingStarted?.Invoke(this, EventArgs.Empty);
                    break;
                case MotionEventActions.Move:
                    // The null-conditional skips the point when no stroke exists yet.
                    CurrentStroke()?.Add(point);
                    break;
                case MotionEventActions.Up:
                    CurrentStroke()?.Add(point);
                    DrawingEnded?.Invoke(this, EventArgs.Empty);
                    SignatureUpdated?.Invoke(this, EventArgs.Empty);
                    break;
                // Cancel ends the gesture without SignatureUpdated; the points already recorded
                // stay in the last stroke and are still drawn.
                case MotionEventActions.Cancel:
                    DrawingEnded?.Invoke(this, EventArgs.Empty);
                    break;
            }

            // Redraws after every handled event, including ones that changed nothing.
            Invalidate();
            // Returning true claims the gesture, so the later Move and Up events keep arriving.
            return true;
        }

        protected override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);
            DrawOn(canvas);
        }

        private List<(float X, float Y)> CurrentStroke() => _strokes.Count > 0 ? _strokes[_strokes.Count - 1] : null;

        private void DrawOn(Canvas canvas)
        {
            // White is painted first so the exported bitmap is opaque rather than transparent.
            canvas.DrawColor(Color.White);
            if (_existingSignature != null)
            {
                canvas.DrawBitmap(_existingSignature, null, new Rect { Left = 0, Top = 0, Right = Width, Bottom = Height }, null);
            }

            foreach (var stroke in _strokes)
            {
                // The point makes a tap visible: a tap gives Down and Up at one spot, so the
                // stroke's only line has zero length.
                canvas.DrawPoint(stroke[0].X, stroke[0].Y, _strokePaint);
                for (var i = 1; i < stroke.Count; i++)
                {
                    canvas.DrawLine(stroke[i - 1].X, stroke[i - 1].Y, stroke[i].X, stroke[i].Y, _strokePaint);
                }
            }

            // Drawn last so the border sits over the image and the strokes; its edges lie on the
            // view's bounds, so only half of the 4-pixel stroke falls inside.
            canvas.DrawRect(0, 0, Width, Height, _borderPaint);
        }
    }
}
