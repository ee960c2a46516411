// Stand-in for Zenject: installers (plain, MonoBehaviour and ScriptableObject ones) get the container and add bindings.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Zenject
{
    public abstract class InstallerBase
    {
        [Inject] protected DiContainer Container { get; private set; }

        public abstract void InstallBindings();
    }

    public abstract class Installer<TDerived> : InstallerBase where TDerived : Installer<TDerived>
    {
        public static void Install(DiContainer container) => container.Install<TDerived>();
    }

    public abstract class Installer<TParam1, TDerived> : InstallerBase where TDerived : Installer<TParam1, TDerived>
    {
        public static void Install(DiContainer container, TParam1 param1) =>
            ((InstallerBase)container.Instantiate(typeof(TDerived), new List<(Type, object)> { (typeof(TParam1), param1) })).InstallBindings();
    }

    public abstract class Installer<TParam1, TParam2, TDerived> : InstallerBase where TDerived : Installer<TParam1, TParam2, TDerived>
    {
        public static void Install(DiContainer container, TParam1 param1, TParam2 param2) =>
            ((InstallerBase)container.Instantiate(typeof(TDerived), new List<(Type, object)> { (typeof(TParam1), param1), (typeof(TParam2), param2) })).InstallBindings();
    }

    public abstract class MonoInstaller : MonoBehaviour
    {
        [Inject] protected DiContainer Container { get; private set; }

        public abstract void InstallBindings();
    }

    public abstract class ScriptableObjectInstaller : ScriptableObject
    {
        [Inject] protected DiContainer Container { get; private set; }

        public abstract void InstallBindings();
    }

    /// <summary>
    /// An empty body in this stub, while Zenject's class of this name also has static
    /// InstallFromResource methods.
    /// </summary>
    public abstract class ScriptableObjectInstaller<TDerived> : ScriptableObjectInstaller where TDerived : ScriptableObjectInstaller<TDerived>
    {
    }
}
