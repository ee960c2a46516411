/*
 * Zenject factory that creates a YesNoDialogWithDontShowAgainCheckBox from
 * YesNoDialogInitializationData.
 */
using Zenject;

namespace Script.UI_Script.PopUpDialog
{
    public class YesNoDialogWithDontShowAgainCheckBox_Factory : PlaceholderFactory<YesNoDialogInitializationData,
            YesNoDialogWithDontShowAgainCheckBox>
    {
    }
}
