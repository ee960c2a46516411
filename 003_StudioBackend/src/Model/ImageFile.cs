namespace Studio.Backend.Model
{
    /// <summary>
    /// An image stored by the backend, with its size and where to fetch it.
    /// </summary>
    public class ImageFile
    {
        public string Name { get; set; }

        public string Extension { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }

        public int Size { get; set; }

        public string Url { get; set; }
    }
}
