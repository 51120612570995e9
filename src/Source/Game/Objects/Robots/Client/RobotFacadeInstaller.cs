using SBM.DependencyInjection;
using SBM.DependencyInjection.Containers;
using Source.Core.ZalbenexClientService;

namespace Source.Game.Objects.Robots.Client
{

    /// <summary>
    /// Specifies the bindings for all scene-specific services.
    /// </summary>
    public sealed class RobotFacadeInstaller : ActorFacadeInstaller
    {
        public override void InstallBindings(IContainer container)
        {
            base.InstallBindings(container);
        }
    }
}
