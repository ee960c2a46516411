// Stand-in for Zenject: contexts run their installers into a container, then initialize, tick (on the engine's frame loop) and dispose what it binds.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Zenject
{
    public abstract class Context : MonoBehaviour
    {
        // Run in this order: the ScriptableObjectInstallers, then the MonoInstallers.
        public List<ScriptableObjectInstaller> ScriptableObjectInstallers = new();
        public List<MonoInstaller> Installers = new();

        List<ITickable> _tickables;
        List<ILateTickable> _lateTickables;
        List<IDisposable> _disposables;
        List<ILateDisposable> _lateDisposables;
        bool _disposed;

        public DiContainer Container { get; private set; }

        protected abstract IEnumerable<MonoBehaviour> InjectableBehaviours();

        // Installs, resolves the NonLazy bindings and the queued injections, then initializes and starts ticking.
        protected void Run(DiContainer parent)
        {
            if (Container != null) {
                return;
            }
            Container = new DiContainer(parent);
            foreach (var behaviour in InjectableBehaviours().Where(b => !(b is Context || b is MonoInstaller)).ToList()) {
                Container.QueueForInject(behaviour);
            }
            foreach (var installer in ScriptableObjectInstallers) {
                Container.Inject(installer);
                installer.InstallBindings();
            }
            foreach (var installer in Installers) {
                Container.Inject(installer);
                installer.InstallBindings();
            }
            Container.ResolveRoots();
            var initializables = Container.ResolveLocal<IInitializable>()
                .OrderBy(i => Container.InitializableOrder.TryGetValue(i.GetType(), out int order) ? order : 0).ToList();
            _tickables = Container.ResolveLocal<ITickable>();
            _lateTickables = Container.ResolveLocal<ILateTickable>();
            _disposables = Container.ResolveLocal<IDisposable>();
            _lateDisposables = Container.ResolveLocal<ILateDisposable>()
                .OrderBy(d => Container.LateDisposableOrder.TryGetValue(d.GetType(), out int order) ? order : 0).ToList();
            foreach (var initializable in initializables) {
                initializable.Initialize();
            }
            EngineLoop.Update += Tick;
            EngineLoop.LateUpdate += LateTick;
        }

        void Tick() => _tickables.ForEach(t => t.Tick());
        void LateTick() => _lateTickables.ForEach(t => t.LateTick());

        // Ends the context: IDisposable.Dispose, then ILateDisposable.LateDispose. Destroying its GameObject does the same.
        public void Dispose()
        {
            if (_disposables == null || _disposed) {
                return;
            }
            _disposed = true;
            EngineLoop.Update -= Tick;
            EngineLoop.LateUpdate -= LateTick;
            _disposables.ForEach(d => d.Dispose());
            _lateDisposables.ForEach(d => d.LateDispose());
        }

        protected virtual void OnDestroy() => Dispose();
    }

    public class ProjectContext : Context
    {
        static ProjectContext s_Instance;

        // The one project context: made on first use if the start made none, and run (with the installers given it) on first use.
        public static ProjectContext Instance
        {
            get {
                if (s_Instance == null) {
                    s_Instance = new GameObject("ProjectContext").AddComponent<ProjectContext>();
                }
                s_Instance.Run();
                return s_Instance;
            }
        }

        void Awake()
        {
            if (s_Instance == null) {
                s_Instance = this;
            }
            DontDestroyOnLoad(gameObject);
        }

        public void Run() => Run(null);

        protected override IEnumerable<MonoBehaviour> InjectableBehaviours() => GetComponentsInChildren<MonoBehaviour>(true);
    }

    // A scene's context: its container's parent is the project context's; it injects the scene's MonoBehaviours.
    public class SceneContext : Context
    {
        static readonly HashSet<MonoBehaviour> s_Injected = new();

        public void Run() => Run(ProjectContext.Instance.Container);

        protected override IEnumerable<MonoBehaviour> InjectableBehaviours()
        {
            s_Injected.RemoveWhere(b => !b);
            var behaviours = FindObjectsOfType<MonoBehaviour>(true)
                .Where(b => !b.transform.root.GetComponent<Context>() && s_Injected.Add(b)).ToList();
            return behaviours.Concat(GetComponentsInChildren<MonoBehaviour>(true));
        }
    }
}
