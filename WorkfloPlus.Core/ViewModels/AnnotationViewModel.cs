using System.IO;
using Cyriro.Mobile.Application.Support.Analytics;
using WorkfloPlus.Core.Controllers;

namespace WorkfloPlus.Core.ViewModels
{
    /// <summary>
    /// Annotating a photo of a media step. The host draws on ImagePath and writes the result to
    /// ResultImagePath; the step then keeps or drops the unannotated original by HasEdits.
    /// </summary>
    public class AnnotationViewModel : BaseViewModel
    {
        private const string ResultFileSuffix = "_annotated.jpg";

        private string _originalImagePath;
        private string _imagePath;
        private bool _hasEdits;

        public override string AnalyticsScreenName => "Annotation";

        public string ImagePath
        {
            get => _imagePath;
            private set => SetProperty(ref _imagePath, value);
        }

        /// <summary>
        /// True while the image differs from the unannotated original.
        /// </summary>
        public bool HasEdits
        {
            get => _hasEdits;
            private set => SetProperty(ref _hasEdits, value);
        }

        public string ResourceId { get; private set; }

        public string ResultImagePath { get; private set; }

        public AnnotationViewModel(IAnalytics analytics, IAutoSignoutController autoSignoutController)
            : base(analytics, autoSignoutController)
        {
        }

        /// <summary>
        /// originalImagePath is null until the photo was first annotated; an image that has one
        /// already carries annotations.
        /// </summary>
        public void Initialize(string imagePath, string originalImagePath, string resourceId, string resourceFolder)
        {
            _originalImagePath = originalImagePath;
            ImagePath = imagePath;
            HasEdits = originalImagePath != null;
            ResourceId = resourceId;
            ResultImagePath = Path.Combine(resourceFolder, resourceId + ResultFileSuffix);
        }

        public void AnnotationAdded()
        {
            HasEdits = true;
        }

        /// <summary>
        /// Drops every annotation: the host redraws from the original image.
        /// </summary>
        public void Reset()
        {
            ImagePath = _originalImagePath ?? ImagePath;
            HasEdits = false;
        }
    }
}
