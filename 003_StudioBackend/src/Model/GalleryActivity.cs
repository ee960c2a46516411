namespace Studio.Backend.Model
{
    /// <summary>
    /// A gallery activity (event) with its own list of models.
    /// </summary>
    public class GalleryActivity
    {
        public int EventId { get; set; }

        public string Name { get; set; }
    }
}
