/*
 * Binds a factory that creates step list reference image items from a prefab and places each one
 * under a parent Transform the caller supplies.
 */
using Script.UI_Script.RightPanel.StepList;
using UnityEngine;
using Zenject;

namespace Script.StudioZenject.UIInstallers
{
	[CreateAssetMenu(fileName = "StepListUIScriptableObjectInstaller", menuName = "Installers/StepListUIScriptableObjectInstaller")]
	public class StepListUIScriptableObjectInstaller : ScriptableObjectInstaller
	{
		[SerializeField]
		private StepList_ReferenceImageItem _referenceImageItemPrefab;

        public override void InstallBindings()
        {
			Container.BindFactory<Transform, StepList_ReferenceImageItem, StepList_ReferenceImageItem_Factory>()
				.FromMethod((container, parent)  =>
				{
					var obj = container.InstantiatePrefabForComponent<StepList_ReferenceImageItem>(_referenceImageItemPrefab);
					var obj_Transform = obj.transform;
					// Passing false keeps the prefab's local position and rotation under the new
					// parent instead of preserving its world pose. The scale is then reset to one.
					obj_Transform.SetParent(parent, false);
					obj_Transform.localScale = Vector3.one;
					return obj;
				});
		}
	}
}
