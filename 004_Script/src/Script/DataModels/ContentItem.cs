/*
 * Maps a backend content item DTO to a local ContentItem that fills only the payload field
 * matching its type.
 */
using Studio.BFF.Model;

namespace Script.DataModels
{
    public class ContentItem
    {
        public ContentItemType ContentType { get; set; }
        public string HTMLText { get; set; }
        public ImageFile MediaFile { get; set; }
        public string ExternalLinkUrl { get; set; }
        
        public static ContentItem Map(ContentItemDTO dto) {
            var contentItem = new ContentItem();
            // Reading ContentType through Value throws if the DTO has no type, and
            // ToContentItemType throws on an unlisted one. The switch then sets just one of the
            // three payload fields and leaves the other two unset.
            contentItem.ContentType = dto.ContentType.Value.ToContentItemType();
            switch (contentItem.ContentType) {
                case ContentItemType.HTMLText:
                    contentItem.HTMLText = dto.HtmlText;
                    break;
                case ContentItemType.MediaFile:
                    contentItem.MediaFile = ImageFile.Map(dto.MediaFile);
                    break;
                case ContentItemType.ExternalLink:
                    contentItem.ExternalLinkUrl = dto.ExternalLinkUrl;
                    break;
            }
            return contentItem;
        }
    }
}
