using SBM.DependencyInjection.Containers;
using SBM.DependencyInjection.Installers;
using UnityEngine;

namespace Source.Game.UI.Gameplay.DamageNumbers
{
    /// <summary>
    /// Binds Damage Number prefabs to the service via the IoC container.
    /// </summary>
    public sealed class DamageNumberInstaller : MonoInstaller
    {
        private const int PoolSize = 10;
        
        #region Serialized Fields

        [SerializeField] private DamageNumber _damageNumberPrefab;

        #endregion
        
        /// <summary>
        /// Bind the Damage Number prefabs to the Damage Number factory.
        /// </summary>
        public override void InstallBindings(IContainer container)
        {
            // Built here from the serialized prefab, and this one instance is the factory the
            // container hands out.
            var factory = new DamageNumberFactory(_damageNumberPrefab, PoolSize);

            //Direct binds
            container.BindSelf<ShowDamageNumberSignal>();
            container.Bind<DamageNumberFactory>().AsSingle(factory);
            // NonLazy creates the service at install time instead of on first resolve.
            container.Bind<DamageNumberService>().AsSingle().NonLazy(); 
        }
    }
}
