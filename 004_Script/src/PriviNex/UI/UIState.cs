/*
 * Four UI states, Open, Closed, Extended and Collapsed, numbered 0 to 3.
 */
namespace PriviNex.UI
{
	public enum UIState
    {
        Open,
        Closed,
        Extended,
        Collapsed
    }
}
