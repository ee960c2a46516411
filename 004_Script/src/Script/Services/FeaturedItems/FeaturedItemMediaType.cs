/*
 * Featured item media kind; Image is 0 and so is the default.
 */
namespace Script.Services.FeaturedItems
{
	public enum FeaturedItemMediaType
	{
		Image = 0,
		Video = 1,
	}
}
