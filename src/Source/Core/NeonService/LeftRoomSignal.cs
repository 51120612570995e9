/*
 * Payloadless signal registered by NeonServiceInstaller, where the event is identified only by its
 * type.
 */
using SBM.DependencyInjection.Signals;

namespace Source.Core.NeonService;

public class LeftRoomSignal : Signal
{
}
