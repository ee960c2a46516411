/*
 * Sort orders: Chronological, then ascending or descending color size and part size.
 */
namespace Script.InstructionMaker.StepEditor
{
	public enum SortByT
	{
		Chronological,
		ColorSizeAsc,
		ColorSizeDesc,
		PartSizeAsc,
		PartSizeDesc
	}
}
