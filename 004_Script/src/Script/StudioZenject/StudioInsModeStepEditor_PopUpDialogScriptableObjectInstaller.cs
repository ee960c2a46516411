/*
 * Registers four Zenject factories. Each one instantiates a serialized dialog prefab through the
 * container and then calls Init on the new component with the YesNoDialogInitializationData passed
 * to the factory's Create. Two of the factories return the same YesNoDialog type from different
 * prefabs, so a caller picks the look by injecting YesNoDialog_Factory or
 * YesNoDialogStyle2_Factory. The lambdas read the prefab fields each time a factory creates a
 * dialog, not while the bindings are installed. Those fields come from the asset made through the
 * CreateAssetMenu entry.
 */
using Script.UI_Script.PopUpDialog;
using UnityEngine;
using Zenject;

namespace Script.StudioZenject
{
    [CreateAssetMenu(fileName = "StudioInsModeStepEditor_PopUpDialogScriptableObjectInstaller", menuName = "Installers/StudioInsModeStepEditor_PopUpDialogScriptableObjectInstaller")]
    public class StudioInsModeStepEditor_PopUpDialogScriptableObjectInstaller : ScriptableObjectInstaller
    {
        [Header("YesNoDialog Popup")]
        [SerializeField][Tooltip("YesNoDialog Popup Prefab")]
        private YesNoDialog _yesNoDialogPrefab;
        [SerializeField][Tooltip("YesNoDialog With Dont Show Again CheckBox Prefab")]
        private YesNoDialogWithDontShowAgainCheckBox yesNoDialogWithDontShowAgainCheckBoxPrefab;
        [SerializeField][Tooltip("YesNoDialog Style2 Popup Prefab")]
        private YesNoDialog _yesNoDialogStyle2Prefab;
        [SerializeField][Tooltip("YesNoDialog With Learn More Button Prefab")]
        private YesNoLearnMoreDialog _yesNoLearnMoreDialogPrefab;

        /// <summary>
        /// Binding order does not matter here because each binding is keyed by its own factory type
        /// and nothing is created until a factory's Create is called.
        /// </summary>
        public override void InstallBindings()
        {
            Container
                .BindFactory<YesNoDialogInitializationData, YesNoDialog, YesNoDialog_Factory>()
                .FromMethod((container, yesNoDialogInitializationData) =>
                {
                    // InstantiatePrefabForComponent lets the container inject the new dialog's
                    // dependencies, so Init runs on an already injected component.
                    var component = container.InstantiatePrefabForComponent<YesNoDialog>(_yesNoDialogPrefab);
                    // Init gets the data only after instantiation, so the prefab itself carries no
                    // per-dialog text or callbacks.
                    component.Init(yesNoDialogInitializationData);

                    return component;
                });

            Container
                .BindFactory<YesNoDialogInitializationData, YesNoDialogWithDontShowAgainCheckBox, YesNoDialogWithDontShowAgainCheckBox_Factory>()
                .FromMethod((container, yesNoDialogInitializationData) =>
                {
                    var component = container.InstantiatePrefabForComponent<YesNoDialogWithDontShowAgainCheckBox>(yesNoDialogWithDontShowAgainCheckBoxPrefab);
                    component.Init(yesNoDialogInitializationData);

                    return component;
                });

            // This binding uses the same YesNoDialog contract as the first one. The separate
            // factory type keeps the two bindings apart, so both can live in the same container.
            Container
                .BindFactory<YesNoDialogInitializationData, YesNoDialog, YesNoDialogStyle2_Factory>()
                .FromMethod((container, yesNoDialogInitializationData) =>
                {
                    var component = container.InstantiatePrefabForComponent<YesNoDialog>(_yesNoDialogStyle2Prefab);
                    component.Init(yesNoDialogInitializationData);

                    return component;
                });

            Container
                .BindFactory<YesNoDialogInitializationData, YesNoLearnMoreDialog, YesNoLearnMoreDialog_Factory>()
                .FromMethod((container, yesNoDialogInitializationData) =>
                {
                    var component = container.InstantiatePrefabForComponent<YesNoLearnMoreDialog>(_yesNoLearnMoreDialogPrefab);
                    component.Init(yesNoDialogInitializationData);

                    return component;
                });
        }
    }
}
