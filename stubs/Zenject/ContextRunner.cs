// Stand-in only (no Zenject counterpart): does what ProjectContext, SceneContext and their kernels do in Unity.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Zenject
{
    /// <summary>
    /// The host's entry to Zenject. Usage:
    /// <code>
    /// var runner = new ContextRunner(new IInstaller[] { projectInstaller }, new IInstaller[] { sceneInstaller1, ... });
    /// runner.Install();     // project container + installers + roots, then scene container + installers,
    ///                       // injects the scene's MonoBehaviours, NonLazy roots, collects the lifecycle lists
    /// // (activate the scene here if it was built inactive: Awake/OnEnable)
    /// runner.Initialize();  // IInitializable.Initialize (project, then scene), hooks ticks into EngineLoop
    /// ...
    /// runner.Dispose();     // unhooks; IDisposable.Dispose (scene, then project)
    /// </code>
    /// Run() does Install() and Initialize(). Installers may be MonoInstallers (components in the
    /// scene; they are not injected as scene objects), ScriptableObjectInstallers or plain installers.
    /// Each container has its own InitializableManager, TickableManager and DisposableManager bound.
    /// </summary>
    public sealed class ContextRunner : IDisposable
    {
        private readonly IInstaller[] _projectInstallers;
        private readonly IInstaller[] _sceneInstallers;
        private Kernel _project;
        private Kernel _scene;
        private bool _hooked;

        public ContextRunner(IEnumerable<IInstaller> projectInstallers, IEnumerable<IInstaller> sceneInstallers)
        {
            _projectInstallers = projectInstallers?.ToArray() ?? Array.Empty<IInstaller>();
            _sceneInstallers = sceneInstallers?.ToArray() ?? Array.Empty<IInstaller>();
        }

        public DiContainer ProjectContainer => _project?.Container;

        public DiContainer SceneContainer => _scene?.Container;

        public void Run()
        {
            Install();
            Initialize();
        }

        public void Install()
        {
            if (_project != null)
            {
                throw new InvalidOperationException("The contexts are already installed.");
            }

            _project = new Kernel(new DiContainer());
            _project.Install(_projectInstallers, Array.Empty<object>());

            var sceneObjects = Object.FindObjectsOfType(typeof(MonoBehaviour), true).Where(o => o is not IInstaller).ToArray();
            _scene = new Kernel(_project.Container.CreateSubContainer());
            _scene.Install(_sceneInstallers, sceneObjects);
        }

        public void Initialize()
        {
            if (_project == null)
            {
                Install();
            }

            _project.Initializables.Initialize();
            _scene.Initializables.Initialize();
            if (!_hooked)
            {
                _hooked = true;
                EngineLoop.OnUpdate += Update;
                EngineLoop.OnLateUpdate += LateUpdate;
                EngineLoop.OnFixedUpdate += FixedUpdate;
            }
        }

        public void Dispose()
        {
            if (_hooked)
            {
                _hooked = false;
                EngineLoop.OnUpdate -= Update;
                EngineLoop.OnLateUpdate -= LateUpdate;
                EngineLoop.OnFixedUpdate -= FixedUpdate;
            }

            _scene?.Disposables.Dispose();
            _project?.Disposables.Dispose();
        }

        private void Update()
        {
            _project.Tickables.Update();
            _scene.Tickables.Update();
        }

        private void LateUpdate()
        {
            _project.Tickables.LateUpdate();
            _scene.Tickables.LateUpdate();
        }

        private void FixedUpdate()
        {
            _project.Tickables.FixedUpdate();
            _scene.Tickables.FixedUpdate();
        }

        private sealed class Kernel
        {
            public readonly DiContainer Container;
            public readonly InitializableManager Initializables;
            public readonly TickableManager Tickables;
            public readonly DisposableManager Disposables;

            public Kernel(DiContainer container)
            {
                Container = container;
                Initializables = new InitializableManager(container);
                Tickables = new TickableManager(container);
                Disposables = new DisposableManager(container);
                container.Bind<InitializableManager>().FromInstance(Initializables).AsSingle();
                container.Bind<TickableManager>().FromInstance(Tickables).AsSingle();
                container.Bind<DisposableManager>().FromInstance(Disposables).AsSingle();
            }

            public void Install(IEnumerable<IInstaller> installers, IEnumerable<object> toInject)
            {
                foreach (var instance in toInject)
                {
                    Container.QueueForInject(instance);
                }

                foreach (var installer in installers)
                {
                    Container.Inject(installer);
                    installer.InstallBindings();
                }

                Container.ResolveRoots();
                Initializables.Collect();
                Tickables.Collect();
                Disposables.Collect();
            }
        }
    }
}
