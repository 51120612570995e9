using Source.Core.WebServices.Data;
using Source.Game.Data;
using System;
using UnityEngine;

namespace Source.Game.Objects.Pawns.View
{
    /// <summary>
    /// Provides the ability to display pawn weapons within the game
    /// </summary>
    public interface IPawnWeapon : IDisposable
    {
        /// <summary>
        /// Invoked when a weapon has finished loading
        /// </summary>
        event ActorWeaponLoadedHandler WeaponLoaded;

        /// <summary>
        /// Configures the weapon view for display, and determines if another weapon needs
        /// to be loaded.
        /// </summary>
        /// <returns>Boolean value indicating whether models need to be loaded</returns>
        bool ConfigureWeapon(Weapon weapon, WeaponVisualData visualData);

        /// <summary>
        /// Loads the weapon if it hasn't been loaded yet
        /// </summary>
        void LoadWeapon();

        /// <summary>
        /// Shows the weapon
        /// </summary>
        void ShowWeapon(bool show = true);

        /// <summary>
        /// Displays the weapon's muzzle flash effect when a weapon is fired
        /// </summary>
        /// <param name="angle">Angle, in radius of the 3d weapon model</param>
        /// <param name="localPlayer">Boolean value if the action was done by the local player</param>
        void DisplayMuzzleEffect(float angle, bool localPlayer);

        /// <summary>
        /// Displays the weapon's lightning fire effect when charging the weapon
        /// </summary>
        /// <param name="angle">Angle of the 3d weapon model</param>
        void DisplayLightningEffect(float angle);
        
        /// <summary>
        /// Enables the weapon shooting trail effect
        /// </summary>
        void UpdateTrailEffect(bool isFiring);
        
        /// <summary>
        /// Plays the weapon's firing sound effect
        /// </summary>
        /// <param name="isLocalPlayer">If the local player has fired the weapon</param>
        void PlayFireSoundEffect(bool isLocalPlayer);
        
        /// <summary>
        /// Plays the weapon's decay sound effect, when charging the weapon
        /// </summary>
        /// <param name="isLocalPlayer">If the local player has initiated the weapon charge</param>
        void PlayDecaySoundEffect(bool isLocalPlayer);
        
        /// <summary>
        /// Plays the weapon's decay sound effect, when firing and swapping weapons
        /// </summary>
        /// <param name="isLocalPlayer">If the local player has initiated the weapon charge or fire</param>
        void PlayCooldownEffect(bool isLocalPlayer);
        
        /// <summary>
        /// Plays the weapon's charging sound effect
        /// </summary>
        void PlayChargeSoundEffect(bool isLocalPlayer);

        /// <summary>
        /// Cancels the charging sound effect
        /// </summary>
        void CancelChargeSoundEffect();

        /// <summary>
        /// Set the weapon tint if TeamVsTeam is enabled
        /// </summary>
        /// <param name="color">The color for the weapon to be tinted</param>
        void SetTint(Color color);
        
        /// <summary>
        /// The weapon toggles the rendering upgrade for double damage when enabled
        /// </summary>
        void SetDoubleDamageEffect(bool enabled);
        
        /// <summary>
        /// The weapon toggles the rendering upgrade for trigger happy when enabled
        /// </summary>
        void SetTriggerHappyEffect(bool enabled);
       
        /// <summary>
        /// Plays the weapon's xp effect
        /// </summary>
        void PlayXPEffect();

        /// <summary>
        /// This is the only read-write member here. The interface does not tie this flag to
        /// ShowWeapon, so setting one does not imply the other.
        /// </summary>
        bool IsInvisible { get; set; }
    }

    /// <summary>
    /// Marked Flags so attributes combine with bitwise OR. Each new member needs its own single
    /// bit; the next free one is 1 &lt;&lt; 1 = 2, and reusing bit 0 would make it match OneShot.
    /// </summary>
    [Flags]
    public enum WeaponAttribute
    {
        /// <summary>
        /// Zero means no attributes. HasFlag(None) is true for every value, so test a bit with
        /// (value &amp; OneShot) != 0 instead.
        /// </summary>
        None = 0,
        /// <summary>
        /// OneShot is bit 0, value 1. A combined value such as OneShot | 2 still passes the OneShot
        /// test.
        /// </summary>
        OneShot = 1 << 0
    }
}
