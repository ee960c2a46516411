/*
 * Zenject installer asset that binds Ins_PageSetupDialog_Factory, so each Create call instantiates
 * a new copy of the assigned dialog prefab and injects its dependencies through Init.
 */
using UnityEngine;
using Zenject;

[CreateAssetMenu(fileName = "PageDesign_Dialog_ScriptableObjectInstaller", menuName = "Installers/PageDesign_Dialog_ScriptableObjectInstaller")]
public class PageDesign_Dialog_ScriptableObjectInstaller : ScriptableObjectInstaller<PageDesign_Dialog_ScriptableObjectInstaller>
{
    [SerializeField]
    [Tooltip("Instruction Page Setup Dialog UI Prefab")]
    private Ins_PageSetupDialog insPageSetupDialogPrefab;

    public override void InstallBindings()
    {
        this.Container.BindFactory<Ins_PageSetupDialog, Ins_PageSetupDialog_Factory>().FromComponentInNewPrefab(insPageSetupDialogPrefab).AsTransient();
    }
}
