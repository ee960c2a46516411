/*
 * Two upload targets: WantedList is 0 and MyStudio is 1.
 */
namespace PriviNex.UI
{
    public enum UploadToMode
    {
        WantedList,
        MyStudio
    }
}
