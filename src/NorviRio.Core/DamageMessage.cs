/*
 * Carries one hit's damage, stun, heat, gib permission, push force and its sources. The shorter
 * constructor leaves heat at zero, and the longer one adds it.
 */
using NorviRio.Core;
using Source.Core.WebServices.Data;

namespace NorviRio.Core
{
    public struct DamageMessage
    {
        public int Damage;
        public float Heat;
        public float StunFactor;
        public BasePlayerController Instigator;
        public ProjectileEntity Projectile;
        public Weapon WeaponInfo;
        public bool CanGib;
        public Vector2D ForcePush;

        public DamageMessage(int damage, float stunFactor, bool canGib, BasePlayerController instigator, ProjectileEntity projectile, Weapon weapon, Vector2D forcePush)
        {
            this.Damage = damage;
            this.StunFactor = stunFactor;
            // This constructor takes no heat, and a struct constructor must assign every field, so
            // Heat starts at 0.
            this.Heat = 0f;
            this.CanGib = canGib;
            this.Instigator = instigator;
            this.Projectile = projectile;
            this.WeaponInfo = weapon;
            this.ForcePush = forcePush;
        }

        /// <summary>
        /// Runs the first constructor, then replaces its zero Heat with the given value.
        /// </summary>
        public DamageMessage(int damage, float stunFactor, float heat, bool canGib, BasePlayerController instigator, ProjectileEntity projectile, Weapon weapon, Vector2D forcePush) : this(damage, stunFactor, canGib, instigator, projectile, weapon, forcePush)
        {
	        this.Heat = heat;
        }
    }
}
