/*
 * Zenject factory that creates a YesNoLearnMoreDialog from YesNoDialogInitializationData.
 */
using Zenject;

namespace Script.UI_Script.PopUpDialog
{
    public class YesNoLearnMoreDialog_Factory : PlaceholderFactory<YesNoDialogInitializationData, YesNoLearnMoreDialog>
    {
    }
}
