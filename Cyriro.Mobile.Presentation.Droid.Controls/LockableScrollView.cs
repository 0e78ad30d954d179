/*
 * A ScrollView whose scrolling can be switched off at runtime: ToggleScrolling sets a flag that
 * both touch overrides read, so while locked the view neither intercepts child touches nor handles
 * Down or Up itself.
 */
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Cyriro.Mobile.Presentation.Droid.Controls
{
    public class LockableScrollView : ScrollView
    {
        /// <summary>
        /// Starts true, so the view behaves like a plain ScrollView until ToggleScrolling(false) is
        /// called.
        /// </summary>
        bool _isScrollable = true;
        
        public LockableScrollView (Context context, IAttributeSet attrs) : base (context, attrs)
        {
        }

        public LockableScrollView (Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
        }

#pragma warning disable XA4308 // Not used
        public override bool OnTouchEvent (MotionEvent e)
        {
            switch (e.Action)
            {
                case MotionEventActions.Down:
                case MotionEventActions.Up:
                    // While locked, Down and Up return false and stay unconsumed; other actions
                    // still reach the base handler.
                    if (_isScrollable)
                        return base.OnTouchEvent (e);
                    return false;
                default:
                    return base.OnTouchEvent (e);
            }
        }
#pragma warning restore XA4308 // Not used

#pragma warning disable XA4308 // Not used
        public override bool OnInterceptTouchEvent (MotionEvent ev)
        {
            if (_isScrollable){
                return base.OnInterceptTouchEvent (ev);
            }

            // Returning false leaves the events with the child views.
            return false;
        }
#pragma warning restore XA4308 // Not used
        
        #region Exposed methods

        public void ToggleScrolling (bool enabled)
        {
            _isScrollable = enabled;
        }

        #endregion
    }
}
