/*
 * Zenject factory that creates a YesNoDialog from YesNoDialogInitializationData.
 */
using Zenject;

namespace Script.UI_Script.PopUpDialog
{
    public class YesNoDialogStyle2_Factory : PlaceholderFactory<
        YesNoDialogInitializationData, YesNoDialog>
    {
    }
}
