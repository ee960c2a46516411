/*
 * Arrow head styles; None is -1, and MAX repeats Line's value 7.
 */
namespace Ins_StyleHelper
{
	public enum ArrowStyleT
	{
    	None = -1,
		NoHeads = 0,
		TriangleEmpty = 1,
		TriangleFilled = 2,
		RectangleEmpty = 3,
		RectangleFilled = 4,
		CircleEmpty = 5,
		CircleFilled = 6,
		Line = 7,
        MAX = 7
	}
}
