using System;
using System.Collections.Generic;
using SBM.DependencyInjection.Containers;
using SBM.Logging;

namespace SBM.DependencyInjection.Installers
{
    /// <summary>
    /// An installer for what becomes available later (an additively loaded scene): besides its bindings it
    /// hands values to objects that are already running, through their <see cref="DelayInjectAttribute"/>
    /// properties, and calls their DelayedInitialize. Calls made before its context runs wait until then.
    /// </summary>
    public abstract class DelayInstaller : MonoInstaller
    {
        private readonly List<Action> _pending = new List<Action>();
        private readonly ISBMLog _log = new SBMLog(nameof(DelayInstaller));

        /// <summary>
        /// The container this installer was installed into; set by its context.
        /// </summary>
        public DiContainer Container { get; internal set; }

        /// <summary>
        /// Fills the running <typeparamref name="TTarget"/>'s delay-injected properties (with the
        /// <typeparamref name="TSource"/> this installer provides, among others), then calls its DelayedInitialize
        /// unless it already had those values (contexts hand new bindings to every listener when they start).
        /// </summary>
        protected void DelayInject<TSource, TTarget>()
        {
            When(() =>
            {
                object target = Container.Resolve(typeof(TTarget)) ?? DiContainer.FindLive(typeof(TTarget));
                if (target == null)
                {
                    _log.LogError("{0} is not running: {1} could not be delay-injected into it", typeof(TTarget).Name, typeof(TSource).Name);
                    return;
                }

                DiContainer.DelayInject(target, Container, DiContainer.OwnerOf(target), false);
            });
        }

        /// <summary>
        /// Binds <typeparamref name="TContract"/> to <paramref name="instance"/>, then delay-injects
        /// <typeparamref name="TTarget"/> as <see cref="DelayInject{TSource,TTarget}"/> does.
        /// </summary>
        protected void DelayInstallInject<TContract, TTarget>(TContract instance)
        {
            When(() =>
            {
                Container.Bind<TContract>().AsSingle(instance).NonLazy();
            });
            DelayInject<TContract, TTarget>();
        }

        /// <summary>
        /// Runs the calls that waited for the context.
        /// </summary>
        internal void RunPending()
        {
            Action[] pending = _pending.ToArray();
            _pending.Clear();
            foreach (Action action in pending)
            {
                action();
            }
        }

        private void When(Action action)
        {
            if (Container != null && Container.IsRunning)
            {
                action();
            }
            else
            {
                _pending.Add(action);
            }
        }
    }
}
