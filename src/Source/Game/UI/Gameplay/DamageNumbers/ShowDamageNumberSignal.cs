using SBM.DependencyInjection.Signals;

namespace Source.Game.UI.Gameplay.DamageNumbers
{
    /// <summary>
    /// Signal used to show the damage numbers on the gameplay screen.
    /// </summary>
    public sealed class ShowDamageNumberSignal : Signal<bool>
    {
    }
}
