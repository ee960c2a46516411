/*
 * Publish status values; All is 0 and so is the default.
 */
namespace Script.DataModels
{
	public enum MyModelPublishStatus
	{
		All = 0,
		Private = 1,
		Published = 2,
	}
}
