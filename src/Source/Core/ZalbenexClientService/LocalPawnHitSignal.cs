/*
 * Signal type carrying three NorviRio.Core Vector2D values, in the declared order.
 */
using NorviRio.Core;
using SBM.DependencyInjection.Signals;

namespace Source.Core.ZalbenexClientService;

public class LocalPawnHitSignal : Signal<Vector2D, Vector2D, Vector2D>
{
}
