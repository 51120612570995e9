/*
 * Signal type carrying a bool, a Weapon and its WeaponVisualData, bound by the pawn installer.
 */
using SBM.DependencyInjection.Signals;
using Source.Core.WebServices.Data;
using Source.Game.Data;

namespace Source.Game.Objects.Pawns.Client
{
    public sealed class PawnWeaponChangedSignal : Signal<bool, Weapon, WeaponVisualData>
    {
        public PawnWeaponChangedSignal()
        {
        }
    }
}
