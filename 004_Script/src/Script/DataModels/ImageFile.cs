/*
 * Holds an image's name, extension, width, height, size and URL, and builds one from three source
 * models by copying the same six values, renaming fields where a source differs. ToString gives
 * multi-line debug text, and ToJson gives indented Newtonsoft JSON of the public properties.
 */
using Newtonsoft.Json;
using Studio.Backend.Model;
using Studio.NorveVik.Models.Gallery;

namespace Script.DataModels
{
    public class ImageFile
    {
        public string Name { get; set; }
        public string Extension { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public int Size { get; set; }
        public string Url { get; set; }

        /// <summary>
        /// Every parameter is optional, so new ImageFile() yields null strings and zero numbers;
        /// two of the Map overloads build an empty instance this way and then fill its properties.
        /// </summary>
        public ImageFile(string name = default, string extension = default, int width = default, int height = default,
            int size = default, string url = default)
        {
            Name = name;
            Extension = extension;
            Width = width;
            Height = height;
            Size = size;
            Url = url;
        }

        public override string ToString()
        {
            var sb = new System.Text.StringBuilder();
            // Each following line is a two-space indented name and value; a null string value
            // appends nothing after the colon.
            sb.Append("class ImageFile {\n");
            sb.Append("  Name: ").Append(Name).Append("\n");
            sb.Append("  Extension: ").Append(Extension).Append("\n");
            sb.Append("  Width: ").Append(Width).Append("\n");
            sb.Append("  Height: ").Append(Height).Append("\n");
            sb.Append("  Size: ").Append(Size).Append("\n");
            sb.Append("  Url: ").Append(Url).Append("\n");
            sb.Append("}\n");
            return sb.ToString();
        }

        /// <summary>
        /// Returns the JSON string presentation of the object
        /// </summary>
        /// <returns>JSON string presentation of the object</returns>
        public virtual string ToJson()
        {
            return JsonConvert.SerializeObject(this, Newtonsoft.Json.Formatting.Indented);
        }

        /// <summary>
        /// A null argument throws NullReferenceException here, as it does in the other two
        /// overloads.
        /// </summary>
        public static ImageFile Map(Studio.BFF.Model.MediaFileDTO mediaFile)
        {
            return new ImageFile(mediaFile.Name, mediaFile.Extension, mediaFile.Width, mediaFile.Height, mediaFile.Size, mediaFile.Url);
        }

        /// <summary>
        /// The source names differ: FileName, ImageWidth, ImageHeight and FileSize become Name,
        /// Width, Height and Size.
        /// </summary>
        public static ImageFile Map(UploadedFile uploadedFile)
        {
            return new ImageFile()
            {
                Name = uploadedFile.FileName,
                Extension = uploadedFile.Extension,
                Width = uploadedFile.ImageWidth,
                Height = uploadedFile.ImageHeight,
                Size = uploadedFile.FileSize,
                Url = uploadedFile.Url
            };
        }

        public static ImageFile Map(Studio.Backend.Model.ImageFile backendImageFile)
        {
            return new ImageFile()
            {
                Name = backendImageFile.Name,
                Extension = backendImageFile.Extension,
                Width = backendImageFile.Width,
                Height = backendImageFile.Height,
                Size = backendImageFile.Size,
                Url = backendImageFile.Url
            };
        }
    }
}
