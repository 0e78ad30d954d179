/*
 * Shows the photos or videos of a media step, passed in through MediaListNavigation, as a paged
 * headset list. Picking an item opens a dialog to view it with the file viewer or to delete it
 * after a second confirmation. Deletion goes through the view model, and its MediaItems change
 * redraws the list. Back writes the remaining items as the activity result before the screen
 * closes.
 */
using System.IO;
using System.Linq;
using Android.App;
using Android.OS;
using Autofac;
using Cyriro.Mobile.Components.FileViewer;
using Presentation.Droid.Alerts;
using WorkfloPlus.Core;
using WorkfloPlus.Core.LocalizationStrings.Generic;
using InJobStrings = WorkfloPlus.Core.LocalizationStrings.InJob.InJob;
using WorkfloPlus.Core.ViewModels;
using WorkfloPlus.Core.ViewModels.Support;
using WorkfloPlus.Realwear.Activities.Navigation;

namespace WorkfloPlus.Realwear.Activities
{
    /// <summary>
    /// The photos or videos of a media step: a picked item can be viewed or deleted. Leaving the
    /// screen answers with the items that are left.
    /// </summary>
    [Activity(Theme = "@style/AppTheme")]
    public class MediaListActivity : BaseListActivity<MediaListViewModel>
    {
        protected override int ItemCount => ViewModel.MediaItems.Count;

        protected override string GetItemText(int index)
        {
            var item = ViewModel.MediaItems[index];
            // The alias wins. Without one, only the file name of the path is shown, for example
            // "IMG_01.jpg" for a path ending in that name.
            return string.IsNullOrEmpty(item.Alias) ? Path.GetFileName(item.Path) : item.Alias;
        }

        protected override void OnItemSelected(int index)
        {
            var item = ViewModel.MediaItems[index];
            var isVideo = ViewModel.MediaType == Media.Video;
            // The view button carries the item's number on its page, matching the list's spoken
            // numbers. With ItemsPerPage 6, index 8 gives 8 % 6 + 1 = 3.
            AlertFactory.GetAlert(this, GetItemText(index), null,
                string.Format(InJobStrings.ViewItem, index % ItemsPerPage + 1), GenericStrings.Cancel,
                isVideo ? InJobStrings.DeleteVideo : InJobStrings.DeletePhoto,
                () => ViewItem(item), null, () => ConfirmDelete(item, isVideo)).Show();
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            ViewModel.TrackViewStartEvent();
            // Missing extras give an empty list and the Photo type.
            MediaListNavigation.ExtractParametersFromNavigationIntent(Intent, out var mediaItems, out var mediaType);
            ViewModel.Initialize(mediaItems, mediaType);
            SetTitle(ViewModel.TitleText);
            RefreshList();
        }

        public override void OnBackPressed()
        {
            // SetResult comes before base.OnBackPressed, which closes the activity. The result is
            // Ok even when nothing was deleted.
            SetResult(Result.Ok, MediaListNavigation.CreateResultIntent(ViewModel.MediaItems));
            base.OnBackPressed();
        }

        protected override void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ViewModel.MediaItems))
            {
                RunOnUiThread(RefreshList);
            }
        }

        private void ViewItem(MediaItemModel item)
        {
            var fileViewer = App.Container.Resolve<IFileViewerComponent>();
            // A file that no installed app can open gets an alert instead.
            if (fileViewer.CanOpen(item.Path))
            {
                fileViewer.Open(item.Path);
            }
            else
            {
                AlertFactory.GetAlert(this, GenericStrings.UnableToOpenFile, GenericStrings.NoAssociatedAppInstalled, GenericStrings.Ok).Show();
            }
        }

        private void ConfirmDelete(MediaItemModel item, bool isVideo)
        {
            // Deletion happens only through the Confirm action, which deletes by ResourceId; the
            // list redraws when the view model reports MediaItems changed.
            AlertFactory.GetAlert(this, isVideo ? InJobStrings.DeleteVideo : InJobStrings.DeletePhoto,
                isVideo ? InJobStrings.AreYouSureDeleteVideo : InJobStrings.AreYouSureDeletePhoto,
                GenericStrings.Confirm, null, GenericStrings.Cancel,
                () => ViewModel.DeleteMediaItem(item.ResourceId)).Show();
        }
    }
}
