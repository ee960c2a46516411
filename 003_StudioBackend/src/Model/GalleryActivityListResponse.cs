using System.Collections.Generic;

namespace Studio.Backend.Model
{
    /// <summary>
    /// The gallery activities with their display status.
    /// </summary>
    public class GalleryActivityListResponse
    {
        public List<GalleryActivity> Activities { get; set; }
    }
}
