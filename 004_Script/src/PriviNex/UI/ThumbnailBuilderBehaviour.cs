using UnityEngine;

namespace PriviNex.UI
{
    /// <summary>
    /// Renders the preview image of a part in one of its colours.
    /// </summary>
    public class ThumbnailBuilderBehaviour : MonoBehaviour
    {
        [SerializeField] private int size = 96;

        public Texture Build(string partName, int colorCode)
        {
            return RenderTextureGenerator.makeTexture(new LDrawPart(partName) { ColorCode = colorCode }, size, size, true);
        }
    }
}
