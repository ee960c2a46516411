/*
 * Root object of the featured items JSON, holding one array of items.
 */
namespace Script.Services.FeaturedItems
{
    public class FeaturedItemList
    {
        public FeaturedItem[] FeaturedItems { get; set; }
    }
}
