/*
 * Registers the part replacement views and controllers used by the LEGO set importer, plus an
 * import success view and controller. InstallBindings first checks that all five layout assets are
 * assigned and throws before anything is registered. It then binds each piece in turn: the part
 * replace view and controller, the success view and controller, replacement items, the replacement
 * option dropdown, and the dropdown's part items. Each component layout is routed to its generic
 * view-component factory through WhenInjectedInto.
 */
using Infohazard.Core;
using Script.Services.LEGOSetImport;
using Script.UI_Script.Toolkit;
using Script.UI_Script.Toolkit.Controllers.LEGOSetImporter;
using Script.UI_Script.Toolkit.Views.LEGOSetImporter;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UIElements;
using Zenject;

namespace Script.StudioZenject.UIInstallers
{
    [CreateAssetMenu(fileName = "PartReplacementPopupInstaller", menuName = "Installers/PartReplacementPopupInstaller")]
    public class PartReplacementPopupInstaller : ScriptableObjectInstaller
    {
        [SerializeField]
        [Expandable]
        private VisualTreeAsset _replacePartViewAsset;

        [SerializeField]
        [Expandable]
        private VisualTreeAsset _successViewAsset;

        [Header("Replacement Item View")]
        [SerializeField]
        [Tooltip("Visual tree asset for selecting a replacement for a missing a part.")]
        [Expandable]
        private VisualTreeAsset _replacePartItemViewAsset;

        /// <summary>
        /// FormerlySerializedAs lets data saved under the name _replacePartDropdownAsset load into
        /// this field.
        /// </summary>
        [FormerlySerializedAs("_replacePartDropdownAsset")]
        [Header("Replacement Dropdown View")]
        [SerializeField]
        [Tooltip("Visual tree asset displaying replacement options for a part.")]
        [Expandable]
        private VisualTreeAsset _replacePartDropdownViewAsset;

        [Header("Replacement Dropdown Item View")]
        [SerializeField]
        [Tooltip("Visual tree asset displaying a replacement part Dropdown item.")]
        [Expandable]
        private VisualTreeAsset _replacementDropdownItem;

        public override void InstallBindings()
        {
            // Runs first, so a missing asset stops installation before any binding exists.
            Validate();

            BindLEGOSetPartReplace();
            BindSuccessView();
            BindReplacementItem();
            BindReplacementOptionDropdownMenu();
            BindPartItem();
        }

        private void BindLEGOSetPartReplace()
        {
            ZenjectUtility.BindViewFactoryIfNotBound<ILEGOSetPartReplaceView, LEGOSetPartReplaceView,
                ILEGOSetPartReplaceView.Factory>(Container, _replacePartViewAsset);

            // Unlike most factories here, this one has no IfNotBound. The controller is created
            // with a list of part infos and a list of strings as runtime arguments.
            Container.BindFactory<IReadOnlyList<LEGOSetPartInfo>, IReadOnlyList<string>, ILEGOSetPartReplaceController, ILEGOSetPartReplaceController.Factory>().To<LEGOSetPartReplaceController>();
        }

        private void BindSuccessView()
        {
            ZenjectUtility.BindViewFactoryIfNotBound<ILEGOSetImportSuccessView, LEGOSetImportSuccessView,
                ILEGOSetImportSuccessView.Factory>(Container, _successViewAsset);
            
            // The success controller factory takes a string runtime argument together with the
            // success view factory.
            ZenjectUtility.BindControllerFactoryIfNotBound<string, ILEGOSetImportSuccessView,
                ILEGOSetImportSuccessController, LEGOSetImportSuccessController, ILEGOSetImportSuccessView.Factory,
                ILEGOSetImportSuccessController.Factory>(Container);
        }
        
        private void BindReplacementItem()
        {
            Container.Bind<VisualTreeAsset>()
                .FromInstance(_replacePartItemViewAsset)
                .WhenInjectedInto<ViewComponentFactory<IReplacementItemViewComponent.InitializationData, ReplacementItemViewComponent>>();

            Container
                .BindFactory<IReplacementItemViewComponent, IReplacementItemController, IReplacementItemController.Factory>()
                .To<ReplacementItemController>()
                .AsSingle();

            Container
                .BindFactory<IReplacementItemViewComponent.InitializationData, ReplacementItemViewComponent, ReplacementItemViewComponent.Factory>()
                .FromFactory<ViewComponentFactory<IReplacementItemViewComponent.InitializationData, ReplacementItemViewComponent>>();
        }

        private void BindReplacementOptionDropdownMenu()
        {
            Container.Bind<VisualTreeAsset>()
                .FromInstance(_replacePartDropdownViewAsset)
                .WhenInjectedInto<ViewComponentFactory<IReplacePartsDropdown.InitializationData, ReplacePartsDropdown>>();
            
            // The contract is the IReplacePartsDropdown interface, while the generic factory
            // builds the concrete ReplacePartsDropdown.
            Container
                .BindFactory<IReplacePartsDropdown.InitializationData, IReplacePartsDropdown, IReplacePartsDropdown.Factory> ()
                .FromFactory<ViewComponentFactory<IReplacePartsDropdown.InitializationData, ReplacePartsDropdown>>();
        }

        private void BindPartItem()
        {
            Container.Bind<VisualTreeAsset>()
                .FromInstance(_replacementDropdownItem)
                .WhenInjectedInto<ViewComponentFactory<PartItemData, PartItemViewComponent>>();
            
            Container
                .BindFactory<PartItemData, PartItemViewComponent, PartItemViewComponent.Factory>()
                .FromFactory<ViewComponentFactory<PartItemData, PartItemViewComponent>>();
        }

        private void Validate()
        {
            var sb = new System.Text.StringBuilder();
            bool isMissingReference = false;

            // The non-short-circuit |= calls IsMissingReference for every field even after one is
            // found missing, so the message collects all of them.
            isMissingReference |= IsMissingReference(_replacePartViewAsset, typeof(VisualTreeAsset), sb);
            isMissingReference |= IsMissingReference(_successViewAsset, typeof(VisualTreeAsset), sb);
            isMissingReference |= IsMissingReference(_replacePartItemViewAsset, typeof(VisualTreeAsset), sb);
            isMissingReference |= IsMissingReference(_replacePartDropdownViewAsset, typeof(VisualTreeAsset), sb);
            isMissingReference |= IsMissingReference(_replacementDropdownItem, typeof(VisualTreeAsset), sb);

            if (isMissingReference)
            {
                // Example: with two assets unassigned, sb holds "VisualTreeAsset, VisualTreeAsset,
                // " and both entries appear in the message. The entries give the type name, not
                // the field name.
                throw new ZenjectException(
                    $"The following settings have not been configured in the installer. \n Missing Settings: {sb}");
            }
        }
        
        /// <summary>
        /// Returns false and leaves the builder alone when the reference is non-null. Otherwise it
        /// appends the type name followed by a comma and space, and returns true.
        /// </summary>
        private static bool IsMissingReference(object fieldReference, Type type, System.Text.StringBuilder sb)
        {
            if (fieldReference != null)
            {
                return false;
            }
            
            sb.Append(type.Name + ", ");
            return true;
        }
    }
}
