/*
 * Immutable signal payload holding a text label, a progress count and a total as 64-bit values;
 * nothing here checks progress against total.
 */
namespace Script.StudioZenject.Signals.FileState
{
    public class FileLoadingProgressChangedSignal
    {
        public string Text { get; }
        public long Progress { get; }
        public long Total { get; }

        public FileLoadingProgressChangedSignal(string text, long progress, long total)
        {
            Text = text;
            Progress = progress;
            Total = total;
        }
    }
}
