namespace Studio.NorveVik.Models.Catalog
{
    public class CatalogItem {
        public string ItemNumber { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
    }
}
