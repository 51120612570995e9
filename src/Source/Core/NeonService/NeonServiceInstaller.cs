/*
 * Installs the networking layer into the dependency container. It binds a projectile depot and
 * pool, the client networking and entity signal types, the optional settings asset, a GameClient,
 * and NeonService behind INeonService.
 */
using Neon.Core.Client;
using Neon.Core.GameEngine;
using Source.Game.Objects.Projectiles;
using Source.Game.Signals;
using Source.Game.UI.Gameplay;
using SBM.DependencyInjection.Factories;
using SBM.DependencyInjection.Installers;
using UnityEngine;

namespace Source.Core.NeonService;

public class NeonServiceInstaller : MonoInstaller
{
    [SerializeField] private NeonSettings _neonSettings;
    [SerializeField] private int _defaultProjectilePoolSize;
    
    public override void InstallBindings(SBM.DependencyInjection.Containers.IContainer container)
    {
        // The depot is built here with the inspector pool size and bound as that one instance, so
        // everyone who resolves the interface receives this object.
        var depot = new MonoDepot<ProjectileFacade, ProjectileFactory>(_defaultProjectilePoolSize);
        container.Bind<IMonoDepot<ProjectileFacade, ProjectileFactory>>().AsSingle(depot);
        container.Bind<ProjectilePool>().AsSingle();

        container.BindSelf<PawnStuckChangedSignal>();

        container.BindSelf<ConnectedToServerSignal>();
        container.BindSelf<ConnectionFailedSignal>();
        container.BindSelf<DisconnectedSignal>();
        container.BindSelf<ReconnectingSignal>();
        container.BindSelf<ReconnectedSignal>();
        container.BindSelf<JoinedRoomSignal>();
        container.BindSelf<LeftRoomSignal>();
        container.BindSelf<EntitySpawnedSignal>();
        container.BindSelf<EntityDespawnedSignal>();
        container.BindSelf<EntityFacadeRemovedSignal>();
        container.BindSelf<PostFacadeSpawnedSignal>();
        container.BindSelf<PostEntitySpawnedSignal>();
        container.BindSelf<PreEntitySnapshotReceivedSignal>();
        container.BindSelf<EntitySnapshotReceivedSignal>();
        container.BindSelf<ToggleNetworkMonitorSignal>();
        container.BindSelf<ConnectingToGameFailedSignal>();
        container.BindSelf<ConnectingToGameSignal>();
        
        // The settings asset is optional, and when the field is left empty no NeonSettings binding
        // is made.
        if (_neonSettings != null)
            container.Bind<NeonSettings>().AsSingle(_neonSettings);
        
        // GameClient is constructed with false as its extra constructor argument.
        container.Bind<GameClient>().AsSingle().WithArguments(false);
        // Callers request INeonService, and the container supplies a NeonService.
        container.Bind<INeonService>().AsSingle<NeonService>();
    }
}
