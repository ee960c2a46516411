/*
 * Holds text and thumbnail fields for a source part and a destination part. BuildThumbnails passes
 * one shared builder to both thumbnails, the source first.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PriviNex.UI
{
    public class PartSummaryUIBehaviour : MonoBehaviour
    {
        [SerializeField] private Text sourceName;
        [SerializeField] private Text sourceDescription;
        [SerializeField] private PartThumbnailBehaviour sourceThumbnail;
        [SerializeField] private Text dstName;
        [SerializeField] private Text dstDescription;
        [SerializeField] private PartThumbnailBehaviour dstThumbnail;

        public void BuildThumbnails(ThumbnailBuilderBehaviour thumbnailBuilder)
        {
            sourceThumbnail.Build(thumbnailBuilder);
            dstThumbnail.Build(thumbnailBuilder);
        }

        private void UpdateUI()
        {

        }
    }
}
