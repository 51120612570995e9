namespace Source.Game.UI.Gameplay.HUD
{
    using SBM.DependencyInjection.Signals;
    using Source.Game.Data;

    /// <summary>
    /// Signal for updating the weapon image shown in the HUD.
    /// </summary>
    public sealed class UpdateWeaponImageSignal : Signal<bool, WeaponVisualData>
    {
    }
}
