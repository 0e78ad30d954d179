using System;
using System.Collections.Generic;
using System.Linq;
using Cyriro.Mobile.Application.Support.Analytics;
using WorkfloPlus.Core.Controllers;
using WorkfloPlus.Core.LocalizationStrings.InJob;
using WorkfloPlus.Core.ViewModels.Support;

namespace WorkfloPlus.Core.ViewModels
{
    /// <summary>
    /// The media list of a photo or video step, opened to view or delete its items; the items left
    /// go back to the step as the screen's result.
    /// </summary>
    public class MediaListViewModel : BaseViewModel
    {
        public override string AnalyticsScreenName => "MediaList";

        public IList<MediaItemModel> MediaItems { get; private set; } = new List<MediaItemModel>();

        public Media MediaType { get; private set; }

        public string TitleText => MediaType == Media.Video ? InJob.ViewVideos : InJob.ViewPhotos;

        public MediaListViewModel(IAnalytics analytics, IAutoSignoutController autoSignoutController)
            : base(analytics, autoSignoutController)
        {
        }

        public void Initialize(IList<MediaItemModel> mediaItems, Media mediaType)
        {
            MediaItems = mediaItems?.ToList() ?? new List<MediaItemModel>();
            MediaType = mediaType;
        }

        public void DeleteMediaItem(Guid resourceId)
        {
            if (MediaItems.Remove(MediaItems.FirstOrDefault(x => x.ResourceId == resourceId)))
                RaisePropertyChanged(nameof(MediaItems));
        }
    }
}
