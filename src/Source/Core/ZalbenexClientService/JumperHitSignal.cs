/*
 * Signal type carrying a PawnFacade, a Unity Vector2 and a float, in order.
 */
using SBM.DependencyInjection.Signals;
using Source.Game.Objects.Pawns.Client;
using UnityEngine;

namespace Source.Core.ZalbenexClientService;

public sealed class JumperHitSignal : Signal<PawnFacade, Vector2, float>
{
    
}
