/*
 * Explicit values run 1 to 10, so a default zero matches no named category.
 */
namespace Script.DataModels
{
	public enum GalleryCategory
	{
		Vehicle = 1 ,
		Space = 2 ,
		Mecha = 3 ,
		Building = 4 ,
		Animal = 5 ,
		Character = 6 ,
		Seasonal = 7 ,
		Life = 8 ,
		Misc = 9 ,
		Unknown = 10
	}
}
