/*
 * Model sort orders; CreationDate is 0 and so is the default.
 */
namespace Script.DataModels
{
	public enum MyModelsSortType
	{
		CreationDate = 0,
		ModelName = 1,
		ModifiedDate = 2
	}
}
