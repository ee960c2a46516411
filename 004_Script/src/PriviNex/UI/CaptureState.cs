/*
 * Internal capture states: Idle is 0, Capture is 1, Finish is 2.
 */
namespace PriviNex.UI
{
    internal enum CaptureState
    {
        Idle,
        Capture,
        Finish
    }
}
