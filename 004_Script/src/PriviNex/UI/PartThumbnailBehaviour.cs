using UnityEngine;

namespace PriviNex.UI
{
    /// <summary>
    /// Shows the preview image of one part in one colour.
    /// </summary>
    public class PartThumbnailBehaviour : MonoBehaviour
    {
        [SerializeField] private UITexture thumbnail;

        public string PartName { get; set; }
        public int ColorCode { get; set; }

        public void Build(ThumbnailBuilderBehaviour thumbnailBuilder)
        {
            thumbnail.mainTexture = thumbnailBuilder.Build(PartName, ColorCode);
        }
    }
}
