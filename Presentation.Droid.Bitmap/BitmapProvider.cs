/*
 * Loads Android bitmaps from file paths for display. Images are decoded, optionally downsampled
 * toward a requested size, then rotated to match their EXIF orientation tag. Videos produce a
 * thumbnail scaled to fit inside the requested box while keeping its aspect ratio. Image
 * downsampling uses two decodes sharing one Options object: a bounds-only pass that fills in the
 * size, then the real decode with the computed sample size.
 */
using Android.Content;
using Android.Graphics;
using Android.Media;
using Android.OS;
using Android.Provider;
using Android.Views;

namespace Presentation.Droid.Bitmap
{
    public static class BitmapProvider
    {
        public static Android.Graphics.Bitmap GetBitmapForImagePath(string path, int? requiredWidth = null, int? requiredHeight = null)
        {
            var options = new BitmapFactory.Options();
            if (requiredWidth != null && requiredHeight != null)
            {
                // A bounds-only decode fills OutWidth and OutHeight without allocating pixels, so
                // the sample size can be chosen before the full decode.
                options.InJustDecodeBounds = true;
                BitmapFactory.DecodeFile(path, options);
                options.InSampleSize = CalculateInSampleSize(options, (int)requiredWidth, (int)requiredHeight);
            }
            // Must be reset, otherwise the next decode also returns only bounds and no bitmap.
            options.InJustDecodeBounds = false;
            var image = BitmapFactory.DecodeFile(path, options);

            //Check orientation of image, rotate accordingly
            var exifInterface = new ExifInterface(path);
            // A missing tag yields 0, which falls to the default branch and leaves the image
            // unrotated.
            var orientation = exifInterface.GetAttributeInt(ExifInterface.TagOrientation, 0);
            Android.Graphics.Bitmap rotatedBitmap = null;

            switch (orientation)
            {
                case (int)Orientation.Rotate90:
                    rotatedBitmap = RotateImage(image, 90);
                    break;
                case (int)Orientation.Rotate180:
                    rotatedBitmap = RotateImage(image, 180);
                    break;
                case (int)Orientation.Rotate270:
                    rotatedBitmap = RotateImage(image, 270);
                    break;
                // Normal, undefined and flip or transpose values all return the bitmap as decoded.
                default:
                    rotatedBitmap = image;
                    break;
            }
            return rotatedBitmap;
        }

        public static Android.Graphics.Bitmap GetBitmapForVideoPath(string path, int? requiredWidth = null, int? requiredHeight = null)
        {
            var image = ThumbnailUtils.CreateVideoThumbnail(path, ThumbnailKind.MiniKind);
            if (image == null)
            {
                return null;
            }
            // A missing dimension falls back to the thumbnail's own. For example, 100 by null on a
            // 200x100 thumbnail gives ratios 0.5 and 1, so the result is 100x50.
            var (scaledWidth, scaledHeight) = CalculateScaledDimensions(requiredWidth ?? image.Width, requiredHeight ?? image.Height, image.Width, image.Height);
            var scaledBitmap = Android.Graphics.Bitmap.CreateScaledBitmap(image, scaledWidth, scaledHeight, true);
            return scaledBitmap;
        }

        static int CalculateInSampleSize(BitmapFactory.Options options, int reqWidth, int reqHeight)
        {
            int height = options.OutHeight;
            int width = options.OutWidth;
            int inSampleSize = 1;

            if (height > reqHeight || width > reqWidth)
            {
                int halfHeight = height / 2;
                int halfWidth = width / 2;
                // Example: 4000x3000 requested at 1000x750 gives halves of 2000x1500, and the loop
                // doubles to 2 and then 4. This decodes to 1000x750, the largest power of two
                // keeping both sides at or above the request.
                while ((halfHeight / inSampleSize) >= reqHeight && (halfWidth / inSampleSize) >= reqWidth)
                {
                    inSampleSize *= 2;
                }
            }
            return inSampleSize;
        }

        static Android.Graphics.Bitmap RotateImage(Android.Graphics.Bitmap source, float angle)
        {
            var matrix = new Matrix();
            matrix.PostRotate(angle);
            // For 90 or 270 degrees the returned bitmap has width and height swapped.
            return Android.Graphics.Bitmap.CreateBitmap(source, 0, 0, source.Width, source.Height, matrix, true);
        }

        static (int, int) CalculateScaledDimensions(int requiredWidth, int requiredHeight, int inputWidth, int inputHeight)
        {
            float xratio = (float)requiredWidth / (float)inputWidth;
            float yratio = (float)requiredHeight / (float)inputHeight;
            // Taking the smaller ratio keeps both sides within the box. The int cast truncates.
            float ratio = xratio > yratio ? yratio : xratio;
            return ((int)(inputWidth * ratio), (int)(inputHeight * ratio));
        }
    }
}
