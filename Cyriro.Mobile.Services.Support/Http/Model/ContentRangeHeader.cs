namespace Cyriro.Mobile.Services.Support.Http.Model
{
    /// <summary>
    /// Byte range of one uploaded block; both ends are inclusive, FullSize is the whole file length.
    /// </summary>
    public class ContentRangeHeader
    {
        public long RangeStart { get; set; }

        public long RangeEnd { get; set; }

        public long FullSize { get; set; }
    }
}
