using System;

namespace WorkfloPlus.Core.ViewModels.Support
{
    /// <summary>
    /// One captured photo or video of a media step. IsProcessing is true while the file is still
    /// being written or cannot be found.
    /// </summary>
    public class MediaItemModel
    {
        public Guid ResourceId { get; set; }

        public string Path { get; set; }

        public string Alias { get; set; }

        public string Extension { get; set; }

        public bool IsProcessing { get; set; }
    }
}
