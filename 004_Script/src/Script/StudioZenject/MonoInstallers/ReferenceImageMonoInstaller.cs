/*
 * Registers two Zenject factories for reference images. Views are created by instantiating a fresh
 * copy of the serialized view prefab. The lock dialog is instantiated from its own prefab, with
 * the given selectables supplied as an extra injection argument.
 */
using System.Collections.Generic;
using UnityEngine;
using Zenject;

namespace Script.StudioZenject.MonoInstallers
{
    public class ReferenceImageMonoInstaller : MonoInstaller
    {
        [SerializeField] private ReferenceImageView _referenceImageViewPrefab;
        [SerializeField] private LockReferenceImageDialog _lockReferenceImageDialogPrefab;

        public override void InstallBindings()
        {
            Container.BindFactory<ReferenceImageView, ReferenceImageView_Factory>()
                .FromComponentInNewPrefab(_referenceImageViewPrefab);
            Container.BindFactory<IEnumerable<ISelectable>, LockReferenceImageDialog, LockReferenceImageDialog.Factory>()
                .FromMethod((container, selectables) =>
                    container.InstantiatePrefabForComponent<LockReferenceImageDialog>(_lockReferenceImageDialogPrefab,
                        new object[] { selectables }))
                .NonLazy();
        }
    }
}
