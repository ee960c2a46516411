/*
 * Lists the home screen tabs and the back-button modes: none, close the screen, or return to the
 * last tab.
 */
namespace Script.UI_Script.Toolkit.Views.HomeScreen
{
    public enum HomeScreenTab
    {
        Home,
        Gallery,
        MyStudioAndMyLikes,
        ModelDetails,
        LEGOSets,
        LEGOSetDetails,
    }

    public enum HomeScreenBackButtonMode
    {
        None,
        CloseScreen,
        LastTab,
    }
}
