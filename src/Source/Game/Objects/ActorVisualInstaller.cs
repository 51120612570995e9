/*
 * Base installer that binds IActorAnimator to one NonLazy instance of the subclass-chosen T,
 * constructed with the serialized Animator. T must be a class implementing IActorAnimator.
 */
using SBM.DependencyInjection.Installers;
using SBM.DependencyInjection.Containers;
using UnityEngine;

namespace Source.Game.Objects
{
    public abstract class ActorVisualInstaller<T> : MonoInstaller where T : class, IActorAnimator
    {

        [SerializeField] protected Animator _animator;

        protected ActorVisualInstaller() { }

        public override void InstallBindings(IContainer container)
        {
            container.Bind<IActorAnimator>()
                .AsSingle<T>()
                .WithArguments(_animator)
                .NonLazy();
        }
    }
}
