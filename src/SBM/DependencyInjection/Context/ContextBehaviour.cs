using System;
using System.Collections.Generic;
using SBM.DependencyInjection.Containers;
using SBM.DependencyInjection.Installers;
using UnityEngine;

namespace SBM.DependencyInjection.Context
{
    /// <summary>
    /// Common part of the contexts: builds a container from the installers it is handed (and those on its own
    /// object), injects its part of the scene, runs Initialize/LateInitialize, ticks the container each frame
    /// and disposes it when destroyed.
    /// </summary>
    public abstract class ContextBehaviour : MonoBehaviour
    {
        [SerializeField] private List<MonoInstaller> _installers = new List<MonoInstaller>();

        private readonly List<ContextBehaviour> _nested = new List<ContextBehaviour>();

        /// <summary>
        /// The installers this context runs, in order (the ones on the context's own object run after them).
        /// </summary>
        public List<MonoInstaller> Installers => _installers;

        /// <summary>
        /// The container, once installed.
        /// </summary>
        public DiContainer Container { get; private set; }

        /// <summary>
        /// True once Initialize and LateInitialize have run.
        /// </summary>
        public bool IsRunning { get; private set; }

        /// <summary>
        /// Creates the container, runs the installers, builds the NonLazy bindings and injects the context's
        /// objects. Does nothing when already installed.
        /// </summary>
        public void Install()
        {
            Install(null);
        }

        /// <summary>
        /// Installs if needed, then calls Initialize; the contexts nested in this one's objects run next, then
        /// LateInitialize, then the delayed installers' pending calls.
        /// </summary>
        public void Run()
        {
            Run(null);
        }

        internal void Install(DiContainer parent)
        {
            if (Container != null)
            {
                return;
            }

            Container = new DiContainer(parent ?? FindParentContainer());
            BindContext(Container);

            foreach (MonoInstaller installer in AllInstallers())
            {
                if (installer is DelayInstaller delayInstaller)
                {
                    delayInstaller.Container = Container;
                }

                try
                {
                    installer.InstallBindings(Container);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }

            foreach (GameObject root in InjectionRoots())
            {
                _nested.AddRange(Container.InjectGameObject(root, this));
            }

            Container.ResolveNonLazy();

            InjectExtra(Container);
        }

        internal void Run(DiContainer parent)
        {
            Install(parent);
            if (IsRunning)
            {
                return;
            }

            IsRunning = true;

            // What the context's objects made in their Awake, after the install (plain copies of prefabs)
            foreach (GameObject root in InjectionRoots())
            {
                foreach (ContextBehaviour nested in Container.InjectGameObject(root, this))
                {
                    if (!_nested.Contains(nested))
                    {
                        _nested.Add(nested);
                    }
                }
            }

            Container.Initialize(() =>
            {
                foreach (ContextBehaviour nested in _nested)
                {
                    if (nested != null)
                    {
                        nested.Run(Container);
                    }
                }

                _nested.Clear();
            });

            foreach (MonoInstaller installer in AllInstallers())
            {
                if (installer is DelayInstaller delayInstaller)
                {
                    delayInstaller.RunPending();
                }
            }
        }

        /// <summary>
        /// The container this one resolves through when nobody passed one.
        /// </summary>
        protected abstract DiContainer FindParentContainer();

        /// <summary>
        /// The objects whose hierarchies this context injects.
        /// </summary>
        protected abstract IEnumerable<GameObject> InjectionRoots();

        protected virtual void BindContext(DiContainer container)
        {
        }

        protected virtual void InjectExtra(DiContainer container)
        {
        }

        protected virtual void Update()
        {
            if (IsRunning)
            {
                Container.Tick();
            }
        }

        protected virtual void LateUpdate()
        {
            if (IsRunning)
            {
                Container.LateTick();
            }
        }

        protected virtual void OnDrawGizmos()
        {
            if (IsRunning)
            {
                Container.DrawGizmos();
            }
        }

        protected virtual void OnDestroy()
        {
            if (Container != null)
            {
                Container.Dispose();
            }

            IsRunning = false;
        }

        private List<MonoInstaller> AllInstallers()
        {
            var all = new List<MonoInstaller>();
            foreach (MonoInstaller installer in _installers)
            {
                if (installer != null && !all.Contains(installer))
                {
                    all.Add(installer);
                }
            }

            foreach (MonoInstaller installer in GetComponents<MonoInstaller>())
            {
                if (installer != null && !all.Contains(installer))
                {
                    all.Add(installer);
                }
            }

            return all;
        }
    }
}
