/*
 * Backs a photo or video capture step by keeping the step's stored resource ids (ValueResourceIds,
 * GUID strings) and a parallel MediaItems list for the view, and updating both together.
 * Initialize must run first to build MediaItems from any ids already saved on the step. New media
 * arrives either through SaveResource with an existing file or through SaveStreamResourceAsync,
 * which writes the stream through the resource controller and marks the item as processing until
 * ProcessingCompleted refreshes it from disk. The removal paths drop both the id and its item and
 * raise PropertyChanged on MediaItems so bound views refresh.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Cyriro.Mobile.Application.Support.InternalExceptions;
using Cyriro.Mobile.Application.Support.Logging;
using Cyriro.Mobile.Externals.ProcedureProProxy.Steps.Photo;
using Cyriro.Mobile.Externals.ProcedureProProxy.Steps.Video;
using Cyriro.Mobile.Models.Steps;
using WorkfloPlus.Core.Controllers;
using WorkfloPlus.Core.LocalizationStrings.InJob;
using WorkfloPlus.Core.ViewModels.Support;

namespace WorkfloPlus.Core.ViewModels.ProcedureSteps
{
    public class MediaStepViewModel : BaseStepViewModel
    {
        /// <summary>
        /// Alert ids passed to InvokeShowAlert; a failed stream write in SaveStreamResourceAsync
        /// raises UnableToSaveGalleryImageAlertId.
        /// </summary>
        public const int UnableToSaveGalleryImageAlertId = 1;
        public const int CannotOpenFileFromGalleryAlertId = 3;

        /// <summary>
        /// Exposed through AnalyticsStepName, which is fixed by whichever constructor ran.
        /// </summary>
        public const string PhotoAnalyticsStepName = "PhotoInputStep";
        public const string VideoAnalyticsStepName = "VideoInputStep";

        /// <summary>
        /// Compared case-sensitively in CreateMediaItem to pick an alias, so any other extension,
        /// including an upper-case one, gets the photo alias.
        /// </summary>
        private const string ExtensionJpeg = ".jpg";
        private const string ExtensionMp4 = ".mp4";
        private const string ExtensionMov = ".mov";

        private IAppSettingsController _appSettingsController;
        private readonly IResourceController _resourceController;
        private readonly Cyriro.Mobile.Application.Support.Logging.ILogger _logger;

        public override string AnalyticsStepName { get; }

        public Media MediaType { get; }

        /// <summary>
        /// Asked of the resource controller on every read.
        /// </summary>
        public string ResourceFolderPath => _resourceController.GetResourcesFolderPath();

        /// <summary>
        /// Builds the capture prompt one flag at a time. Each set flag formats the current text
        /// with its capture label and appends its plural label. After photos, ", " is added when
        /// both video and audio follow, and " &amp; " when only one of them does. For Photo alone
        /// the result is AddMediaToCapture formatted with CapturePhoto, followed by Photos.
        /// </summary>
        public string AddMediaText
        {
            get
            {
                var addMediaText = InJob.AddMediaToCapture;

                if (MediaType.HasFlag(Media.Photo))
                {
                    addMediaText = string.Format(addMediaText, InJob.CapturePhoto);
                    addMediaText += InJob.Photos;

                    if (MediaType.HasFlag(Media.Video) && MediaType.HasFlag(Media.Audio))
                        addMediaText += ", ";
                    else if (MediaType.HasFlag(Media.Video) || MediaType.HasFlag(Media.Audio))
                        addMediaText += " & ";
                }

                if (MediaType.HasFlag(Media.Video))
                {
                    addMediaText = string.Format(addMediaText, InJob.CaptureVideo);
                    addMediaText += InJob.Videos;
                    if (MediaType.HasFlag(Media.Audio))
                        addMediaText += " & ";
                }

                if (MediaType.HasFlag(Media.Audio))
                {
                    addMediaText = string.Format(addMediaText, InJob.CaptureAudio);
                    addMediaText += InJob.Audio;
                }

                return addMediaText;
            }
        }

        /// <summary>
        /// Holds one entry per stored id, in id order when Initialize builds it; the other methods
        /// add, remove or update entries in place.
        /// </summary>
        public IList<MediaItemModel> MediaItems { get; private set; } = new List<MediaItemModel>();

        /// <summary>
        /// Read from the app settings on every access.
        /// </summary>
        public bool IsOptimiseMediaUploadEnabled => _appSettingsController.IsOptimiseMediaUploadEnabled;

        /// <summary>
        /// The photo constructor sets MediaType and the analytics name to the photo values.
        /// </summary>
        public MediaStepViewModel(IPhotoInputStep photoInputStep, 
            IResourceController resourceController, 
            JobInstanceStepModel jobInstanceStepModel, 
            Cyriro.Mobile.Application.Support.Logging.ILogger logger,
            IAppSettingsController appSettingsController)
            : base(photoInputStep, jobInstanceStepModel)
        {
            _resourceController = resourceController;
            _appSettingsController = appSettingsController;
            _logger = logger;
            MediaType = Media.Photo;
            AnalyticsStepName = PhotoAnalyticsStepName;
        }

        /// <summary>
        /// The video counterpart of the photo constructor.
        /// </summary>
        public MediaStepViewModel(IVideoInputStep videoInputStep, 
            IResourceController resourceController,
             JobInstanceStepModel jobInstanceStepModel,
             Cyriro.Mobile.Application.Support.Logging.ILogger logger, 
             IAppSettingsController appSettingsController)
            : base(videoInputStep, jobInstanceStepModel)
        {
            _resourceController = resourceController;
            _appSettingsController = appSettingsController;
            _logger = logger;
            MediaType = Media.Video;
            AnalyticsStepName = VideoAnalyticsStepName;
        }

        /// <summary>
        /// A null id array becomes empty, so a step with no saved media gets an empty list.
        /// Guid.Parse throws FormatException for any stored id that is not a GUID string.
        /// </summary>
        public void Initialize()
        {
            ValueResourceIds = ValueResourceIds ?? new string[0];
            MediaItems = ValueResourceIds.Select(m => CreateMediaItem(Guid.Parse(m))).ToList();
        }

        /// <summary>
        /// List.Remove drops only the first matching id string and does nothing if the id is
        /// absent; the matching item is then removed as well.
        /// </summary>
        public void DeleteResource(Guid resourceId)
        {
            var resourceIds = ValueResourceIds.ToList();
            resourceIds.Remove(resourceId.ToString());
            ValueResourceIds = resourceIds.ToArray();

            RemoveMediaItem(resourceId);
        }

        /// <summary>
        /// Called when a stream save fails: the id is removed here and then again through
        /// DeleteResource, which also removes the media item.
        /// </summary>
        public void CancelProcessing(Guid resourceId)
        {
            var resourceIds = ValueResourceIds.ToList();
            resourceIds.Remove(resourceId.ToString());
            ValueResourceIds = resourceIds.ToArray();

            DeleteResource(resourceId);
        }

        /// <summary>
        /// Rebuilds the item from the resource file and copies its fields onto the existing entry.
        /// The instance the view already holds stays in the list, and only its alias, extension,
        /// path and processing flag change.
        /// </summary>
        public void ProcessingCompleted(Guid resourceId)
        {
            var processedMedia = CreateMediaItem(resourceId);
            processedMedia.IsProcessing = false;

            var item = MediaItems.FirstOrDefault(x => x.ResourceId == resourceId);
            item.Alias = processedMedia.Alias;
            item.Extension = processedMedia.Extension;
            item.Path = processedMedia.Path;
            item.IsProcessing = processedMedia.IsProcessing;



            RaisePropertyChanged(nameof(MediaItems));
        }

        /// <summary>
        /// Appends the id to the stored array, creating it when null, and then adds the item. With
        /// an empty path, the file path is looked up by id.
        /// </summary>
        public void SaveResource(Guid resourceId, string path = "")
        {
            var resourceIds = ValueResourceIds?.ToList() ?? new List<string>();
            resourceIds.Add(resourceId.ToString());
            ValueResourceIds = resourceIds.ToArray();

            AddMediaItem(resourceId, path);
        }

        /// <summary>
        /// The item is added before the write so that it appears at once. The file is named from
        /// the id plus the given extension, so an id with ".mp4" is written as "&lt;id&gt;.mp4".
        /// Only after a successful write is the id stored and the item flagged as processing. On
        /// failure, the alert is shown unless the token was cancelled, and the id and item are
        /// removed. The method returns whether the write succeeded.
        /// </summary>
        public async Task<bool> SaveStreamResourceAsync(Guid resourceId, Stream stream, string extension,
            CancellationToken cancellationToken)
        {
            AddMediaItem(resourceId);

            var saved = await _resourceController.SaveResourceStreamAsync($"{resourceId}{extension}", stream, cancellationToken);

            if (saved)
            {
                var resourceIds = ValueResourceIds == null ? new List<string>() : ValueResourceIds.ToList();
                resourceIds.Add(resourceId.ToString());
                ValueResourceIds = resourceIds.ToArray();
                SetIsProcessingOfMediaItem(resourceId, true);
            }
            else
            {
                if (!cancellationToken.IsCancellationRequested)
                    InvokeShowAlert(UnableToSaveGalleryImageAlertId);

                CancelProcessing(resourceId);
            }

            return saved;
        }

        public void DeleteAllResources()
        {
            ValueResourceIds = new string[0];
            MediaItems.Clear();
        }

        /// <summary>
        /// Uses the given path, or looks the file up by id when the path is empty, and derives the
        /// alias from the extension: ".mov" or ".mp4" gives the video label plus the extension, and
        /// anything else gives the photo label.
        /// </summary>
        private MediaItemModel CreateMediaItem(Guid resourceId, string path = "")
        {
            try
            {
                var resourcePath = string.IsNullOrEmpty(path) ? _resourceController.GetResourcePathIfExists(resourceId) : path;
                var extension = System.IO.Path.GetExtension(resourcePath);
                string alias;

                switch (extension)
                {
                    case ExtensionJpeg:
                        alias = InJob.Photo + extension;
                        break;
                    case ExtensionMov:
                    case ExtensionMp4:
                        alias = InJob.Video + extension;
                        break;
                    default:
                        alias = InJob.Photo + extension;
                        break;
                }

                return new MediaItemModel { ResourceId = resourceId, Path = resourcePath, Alias = alias, Extension = extension };
            }
            catch (WorkfloPlusException x)
            {
                _logger.Error("No file found", x);
                return new MediaItemModel
                {
                    ResourceId = resourceId,
                    Alias = InJob.ResourceUnavailable,
                    IsProcessing = true
                };
            }
        }

        private void AddMediaItem(Guid resourceId, string path = "")
        {
            MediaItems.Add(CreateMediaItem(resourceId, path));

            RaisePropertyChanged(nameof(MediaItems));
        }

        /// <summary>
        /// Single requires at most one item per id. Nothing is removed when no item matches, but
        /// the change notification is still raised.
        /// </summary>
        private void RemoveMediaItem(Guid resourceId)
        {
            if (MediaItems.Any(x => x.ResourceId == resourceId))
                MediaItems.Remove(MediaItems.Single(m => m.ResourceId == resourceId));

            RaisePropertyChanged(nameof(MediaItems));
        }

        /// <summary>
        /// Used after a successful stream write to mark the new item as processing.
        /// </summary>
        private void SetIsProcessingOfMediaItem(Guid resourceId, bool isProcessing)
        {
            var item = MediaItems.FirstOrDefault(x => x.ResourceId == resourceId);
            item.IsProcessing = isProcessing;

            RaisePropertyChanged(nameof(MediaItems));
        }
    }
}
