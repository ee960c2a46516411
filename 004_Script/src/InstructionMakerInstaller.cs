/*
 * Registers the instruction-mode services and UI factories in a Zenject container;
 * InstructionMakerMonoInstaller runs it through Container.Install before adding its own bindings.
 * InstallBindings binds a single tooltip service and fifteen prefab-backed item factories. It then
 * takes a render-texture component that already exists in the scene. Last come three services that
 * are registered only when the helper reports no existing binding, so a registration made
 * elsewhere is kept.
 */
using Script.Services;
using Script.Supports;
using Script.UI_Script.Toolkit;
using UnityEngine;
using Zenject;

public class InstructionMakerInstaller : Installer<InstructionMakerInstaller>
{
    public override void InstallBindings() {
        // BindInterfacesTo exposes TooltipService only through its interfaces, so consumers cannot
        // resolve the concrete type.
        Container.BindInterfacesTo<TooltipService>().AsSingle();
        BindUIPrefabFactories();

        // FromComponentInHierarchy looks up an existing Ins_RenderTextureWorldExtension in the
        // scene rather than creating one, so the component must already be placed there.
        Container.BindInterfacesAndSelfTo<Ins_RenderTextureWorldExtension>().FromComponentInHierarchy().AsSingle();

        // The ?. applies AsSingle only when the helper hands back a binding; otherwise the
        // existing registration is left untouched.
        Script.StudioZenject.ZenjectUtility.BindInterfacesToIfNotBound<ISubmodelService, SubmodelService>(Container)?.AsSingle();

        // Bound as self too, so callers can inject the concrete page-design zoom controller as
        // well as IZoomController.
        Script.StudioZenject.ZenjectUtility.BindInterfacesAndSelfToIfNotBound<Script.IZoomController, Script.InstructionMaker.Ins_PageDesignZoomController>(Container)?.AsSingle();
        Script.StudioZenject.ZenjectUtility.BindInterfacesToIfNotBound<IViewStack, ViewStack>(Container)?.AsSingle();
    }

    /// <summary>
    /// Every factory here takes the prefab GameObject as its Create argument and PrefabFactory
    /// builds the item from it, so the caller picks the prefab on each call rather than at bind
    /// time.
    /// </summary>
    private void BindUIPrefabFactories() {
        Container.BindFactory<GameObject, Ins_PageDesign_PageItem, Ins_PageDesign_PageItem_Factory>().FromFactory<PrefabFactory<Ins_PageDesign_PageItem>>();
        Container.BindFactory<GameObject, Ins_PageDesign_SlotItem, Ins_PageDesign_SlotItem_Factory>().FromFactory<PrefabFactory<Ins_PageDesign_SlotItem>>();
        Container.BindFactory<GameObject, Ins_PageDesign_StepItem, Ins_PageDesign_StepItem_Factory>().FromFactory<PrefabFactory<Ins_PageDesign_StepItem>>();   
        Container.BindFactory<GameObject, Ins_PageDesign_StepItem_PartItem, Ins_PageDesign_StepItem_PartItem_Factory>().FromFactory<PrefabFactory<Ins_PageDesign_StepItem_PartItem>>();       
        Container.BindFactory<GameObject, Ins_PageDesign_PageCardItem, Ins_PageDesign_PageCardItem_Factory>().FromFactory<PrefabFactory<Ins_PageDesign_PageCardItem>>();
        Container.BindFactory<GameObject, Ins_PageDesign_TextItem, Ins_PageDesign_TextItem_Factory>().FromFactory<PrefabFactory<Ins_PageDesign_TextItem>>();
        Container.BindFactory<GameObject, Ins_PageDesign_ImageItem, Ins_PageDesign_ImageItem_Factory>().FromFactory<PrefabFactory<Ins_PageDesign_ImageItem>>();
        Container.BindFactory<GameObject, Ins_PageDesign_ArrowItem, Ins_PageDesign_ArrowItem_Factory>().FromFactory<PrefabFactory<Ins_PageDesign_ArrowItem>>();
        Container.BindFactory<GameObject, Ins_PageDesign_SizeGuideItem, Ins_PageDesign_SizeGuideItem_Factory>().FromFactory<PrefabFactory<Ins_PageDesign_SizeGuideItem>>();
        Container.BindFactory<GameObject, Ins_PageDesign_ColorGuideItem, Ins_PageDesign_ColorGuideItem_Factory>().FromFactory<PrefabFactory<Ins_PageDesign_ColorGuideItem>>();
        Container.BindFactory<GameObject, Ins_PageDesign_BOMItem, Ins_PageDesign_BOMItem_Factory>().FromFactory<PrefabFactory<Ins_PageDesign_BOMItem>>();
        Container.BindFactory<GameObject, Ins_PageDesign_BOMItem_PartItem, Ins_PageDesign_BOMItem_PartItem_Factory>().FromFactory<PrefabFactory<Ins_PageDesign_BOMItem_PartItem>>();
        Container.BindFactory<GameObject, Ins_PageDesign_StepItem_Callout, Ins_PageDesign_StepItem_Callout_Factory>().FromFactory<PrefabFactory<Ins_PageDesign_StepItem_Callout>>();
        Container.BindFactory<GameObject, Ins_PageDesign_CalloutArrowItem, Ins_PageDesign_CalloutArrowItem_Factory>().FromFactory<PrefabFactory<Ins_PageDesign_CalloutArrowItem>>();
        // The popup-list factory follows the same prefab-per-call pattern as the page-design items
        // above.
        Container.BindFactory<GameObject, SBPopUpList, SBPopUpList_Factory>().FromFactory<PrefabFactory<SBPopUpList>>();         
    }
}
