/*
 * Zenject factory that creates a YesNoDialog from YesNoDialogInitializationData.
 */
using Zenject;

namespace Script.UI_Script.PopUpDialog
{
    public class YesNoDialog_Factory : PlaceholderFactory<YesNoDialogInitializationData, YesNoDialog>
    {
    }
}
