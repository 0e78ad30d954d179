/*
 * Builds and reads the intents for MediaListActivity. The items travel as one serialized string
 * under the same extra in both the opening and the result intent. The string is produced by the
 * IDataConverter from the app container, and the media type travels as its int value.
 */
using System.Collections.Generic;
using Android.Content;
using Autofac;
using Cyriro.Mobile.Application.Support.DataConversion;
using WorkfloPlus.Core;
using WorkfloPlus.Core.ViewModels.Support;

namespace WorkfloPlus.Realwear.Activities.Navigation
{
    /// <summary>
    /// Builds and reads the intents of the media list: it opens with a step's photos or videos and
    /// answers with the items that are left.
    /// </summary>
    public static class MediaListNavigation
    {
        private const string ExtraMediaItems = "MediaItems";
        private const string ExtraMediaType = "MediaType";

        public static Intent CreateNavigationIntent(Context packageContext, IList<MediaItemModel> mediaItems, Media mediaType)
        {
            var intent = new Intent(packageContext, typeof(MediaListActivity));
            intent.PutExtra(ExtraMediaItems, Serialize(mediaItems));
            intent.PutExtra(ExtraMediaType, (int)mediaType);
            return intent;
        }

        public static void ExtractParametersFromNavigationIntent(Intent intent, out IList<MediaItemModel> mediaItems, out Media mediaType)
        {
            mediaItems = Deserialize(intent);
            // A missing type falls back to Photo.
            mediaType = (Media)intent.GetIntExtra(ExtraMediaType, (int)Media.Photo);
        }

        public static Intent CreateResultIntent(IList<MediaItemModel> mediaItems)
        {
            return new Intent().PutExtra(ExtraMediaItems, Serialize(mediaItems));
        }

        public static void ExtractParametersFromResultIntent(Intent intent, out IList<MediaItemModel> mediaItems)
        {
            mediaItems = Deserialize(intent);
        }

        private static string Serialize(IList<MediaItemModel> mediaItems)
        {
            // A null list is serialized as an empty list, so the extra is always written.
            return App.Container.Resolve<IDataConverter>().Serialize(mediaItems ?? new List<MediaItemModel>());
        }

        private static IList<MediaItemModel> Deserialize(Intent intent)
        {
            var json = intent?.GetStringExtra(ExtraMediaItems);
            // A null intent or a missing or empty extra gives an empty list rather than null.
            return string.IsNullOrEmpty(json)
                ? new List<MediaItemModel>()
                : App.Container.Resolve<IDataConverter>().Deserialize<List<MediaItemModel>>(json);
        }
    }
}
