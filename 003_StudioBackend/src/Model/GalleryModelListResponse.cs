using System.Collections.Generic;

namespace Studio.Backend.Model
{
    /// <summary>
    /// One page of gallery models and the total number of models the query found.
    /// </summary>
    public class GalleryModelListResponse
    {
        public List<GalleryModel> Models { get; set; }

        public int TotalCount { get; set; }
    }
}
