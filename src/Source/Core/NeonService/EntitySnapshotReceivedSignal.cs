/*
 * Signal carrying one INetworkedEntity, registered beside PreEntitySnapshotReceivedSignal in
 * NeonServiceInstaller.
 */
using Neon.Core.Entities;
using SBM.DependencyInjection.Signals;

namespace Source.Core.NeonService;

public class EntitySnapshotReceivedSignal : Signal<INetworkedEntity>
{
}
