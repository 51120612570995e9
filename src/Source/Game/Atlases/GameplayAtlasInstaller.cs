/*
 * Installer that binds UIHudSpriteAtlas with AsSingle and builds it with the SpriteAtlas assigned
 * to this component in the Inspector.
 */
namespace Source.Game.Atlases
{
    using SBM.DependencyInjection;
    using SBM.DependencyInjection.Containers;
    using SBM.DependencyInjection.Installers;
    using UnityEngine;
    using UnityEngine.U2D;

    public sealed class GameplayAtlasInstaller : MonoInstaller
    {
        [SerializeField]
        private SpriteAtlas _uiHUDAtlas;

        /// <summary>
        /// The result of AsSingle is cast to IBindCondition to reach WithArguments, which passes
        /// the serialized atlas.
        /// </summary>
        public override void InstallBindings(SBM.DependencyInjection.Containers.IContainer container)
        {
            ((IBindCondition)container.Bind<UIHudSpriteAtlas>().AsSingle<UIHudSpriteAtlas>())
                .WithArguments(_uiHUDAtlas);
        }
    }
}
