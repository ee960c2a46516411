/*
 * Length units numbered 0 to 2: inches, millimeters and pixels.
 */
namespace Ins_StyleHelper
{
	public enum LengthUnitT
	{
		Inches = 0,
		Millimeters = 1,
		Pixels = 2
	}
}
