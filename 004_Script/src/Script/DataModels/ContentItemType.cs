/*
 * Content item kinds: HTML text, media file or external link.
 */
namespace Script.DataModels
{
	public enum ContentItemType
	{
		HTMLText,
		MediaFile,
		ExternalLink,
	}
}
