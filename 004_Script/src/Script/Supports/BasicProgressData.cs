/*
 * Holds one progress report: a total, a current value and a text, all settable, with both counts
 * defaulting to zero.
 */
namespace Script.Supports
{
    public class BasicProgressData
    {
        public BasicProgressData(int total = 0, int progressValue = 0, string text = "")
        {
            Total = total;
            ProgressValue = progressValue;
            Text = text;
        }

        public int Total { get; set; }
        public int ProgressValue { get; set; }
        public string Text { get; set; }
    }
}
