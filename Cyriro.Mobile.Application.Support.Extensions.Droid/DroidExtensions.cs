using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Media;
using Android.OS;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.Core.Graphics.Drawable;
using Newtonsoft.Json;

namespace Cyriro.Mobile.Application.Support.Extensions.Droid
{
    public static class DroidExtensions
    {
        /// <summary>
        /// Large and extra-large screen layouts count as tablets.
        /// </summary>
        public static bool IsTablet(this Activity activity)
        {
            return (activity.Resources.Configuration.ScreenLayout & ScreenLayout.SizeMask) >= ScreenLayout.SizeLarge;
        }

        /// <summary>
        /// Hides the keyboard from the focused view's window (a new view stands in when nothing has focus).
        /// </summary>
        public static void HideSoftKeyboard(this Activity activity)
        {
            var view = activity.CurrentFocus ?? new View(activity);
            var inputMethodManager = (InputMethodManager)activity.GetSystemService(Context.InputMethodService);
            inputMethodManager.HideSoftInputFromWindow(view.WindowToken, HideSoftInputFlags.None);
        }

        /// <summary>
        /// Focuses the field and shows the keyboard for it.
        /// </summary>
        public static void ShowKeyboard(this Activity activity, EditText editText)
        {
            editText.RequestFocus();
            var inputMethodManager = (InputMethodManager)activity.GetSystemService(Context.InputMethodService);
            inputMethodManager.ShowSoftInput(editText, ShowFlags.Implicit);
        }

        /// <summary>
        /// Tints the drawable with the ARGB colour; Mutate keeps the tint off other users of the same resource.
        /// </summary>
        public static void ApplyColourFilter(this Drawable drawable, int colour)
        {
            drawable?.Mutate().SetColorFilter(colour, PorterDuff.Mode.SrcIn);
        }

        /// <summary>
        /// The centre of the bitmap scaled to width x height; the source bitmap is left as it is.
        /// </summary>
        public static BitmapDrawable GetThumbnail(this Bitmap bitmap, int width, int height)
        {
            return new BitmapDrawable(Android.App.Application.Context.Resources, ThumbnailUtils.ExtractThumbnail(bitmap, width, height));
        }

        public static RoundedBitmapDrawable GetRoundedImage(this Bitmap bitmap, float cornerRadius)
        {
            var rounded = RoundedBitmapDrawableFactory.Create(Android.App.Application.Context.Resources, bitmap);
            rounded.CornerRadius = cornerRadius;
            return rounded;
        }

        public static RoundedBitmapDrawable GetRoundedThumbnail(this Bitmap bitmap, int width, int height, float cornerRadius)
        {
            return bitmap.GetThumbnail(width, height).Bitmap.GetRoundedImage(cornerRadius);
        }

        /// <summary>
        /// Stores the value as JSON under the key (a persistable bundle only holds simple values) and returns the bundle.
        /// </summary>
        public static PersistableBundle Store<T>(this PersistableBundle bundle, string key, T value)
        {
            bundle.PutString(key, JsonConvert.SerializeObject(value));
            return bundle;
        }

        /// <summary>
        /// The value stored under the key by Store, or the type's default when the key is absent.
        /// </summary>
        public static T Retrieve<T>(this PersistableBundle bundle, string key)
        {
            var json = bundle?.GetString(key);
            return json == null ? default : JsonConvert.DeserializeObject<T>(json);
        }
    }
}
