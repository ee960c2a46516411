/*
 * Zenject factory that creates AddToWantedListDialog instances with no runtime arguments.
 */
using Zenject;

namespace Script.UI_Script.PopUpDialog
{
    public class AddToWantedListDialog_Factory : PlaceholderFactory<AddToWantedListDialog>
    {
    }
}
