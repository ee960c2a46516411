/*
 * Creates the overlay shadow root from a prefab under the scene's UIRoot, stretches it over the
 * full UIRoot and binds it in the container as one shared instance. Classes such as the
 * wanted-list dialog receive it by injection.
 */
using UnityEngine;
using Zenject;

[CreateAssetMenu(fileName = "OverlayShadowPanelRoot_ScriptableObjectInstaller", menuName = "Installers/OverlayShadowPanelRoot_ScriptableObjectInstaller")]
public class OverlayShadowPanelRoot_ScriptableObjectInstaller : ScriptableObjectInstaller<OverlayShadowPanelRoot_ScriptableObjectInstaller>
{
    /// <summary>
    /// Overlay Shadow Panel Root Prefab
    /// </summary>
    [SerializeField, Tooltip("Overlay Shadow Panel Root Prefab")]
    private OverlayShadowPanelRoot _shadowPanelPrefab;

    public override void InstallBindings()
    {
        // Uses the first UIRoot that FindObjectOfType returns; the scene must contain one when
        // bindings are installed.
        var uiRoot = FindObjectOfType<UIRoot>().transform;
        // Made through the container, so the prefab's own injected members are filled.
        var overlayShadowPanelRoot = Container.InstantiatePrefabForComponent<OverlayShadowPanelRoot>(_shadowPanelPrefab);

        // False keeps the prefab's local layout relative to UIRoot and does not preserve its world
        // position.
        overlayShadowPanelRoot.transform.SetParent(uiRoot, false);

        var uiWidget = overlayShadowPanelRoot.GetComponent<UIWidget>();
        // Each edge uses relative 0 or 1 with no offset, so the widget fills UIRoot exactly.
        uiWidget.topAnchor.Set(uiRoot, 1f, 0f);
        uiWidget.bottomAnchor.Set(uiRoot, 0f, 0f);
        uiWidget.rightAnchor.Set(uiRoot, 1f, 0f);
        uiWidget.leftAnchor.Set(uiRoot, 0f, 0f);
        uiWidget.updateAnchors = UIRect.AnchorUpdate.OnUpdate;

        // Also binds its interfaces, such as IShadowRoot, to the same instance.
        Container.BindInterfacesAndSelfTo<OverlayShadowPanelRoot>().FromInstance(overlayShadowPanelRoot).AsSingle();
    }
}
