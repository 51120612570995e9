using Newtonsoft.Json;
using System;

namespace Source.Core.WebServices.Data {
    /// <summary>
    /// A weapon (mod) of the catalog, or a projectile that only the game fires (WeaponTypeID 0):
    /// how it shoots (times in milliseconds), how its projectile flies (pixels) and what it does.
    /// </summary>
    [Serializable]
    public sealed class Weapon : BaseData {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        /// <summary>
        /// The weapon's family; 0 for projectiles that are not held (explosions, fragments).
        /// </summary>
        [JsonProperty("weapon_type_id")]
        public int WeaponTypeID { get; set; }

        /// <summary>
        /// The family of WeaponTypeID, linked by the data service.
        /// </summary>
        [JsonIgnore]
        public WeaponType WeaponType { get; set; }

        [JsonProperty("rarity_id")]
        public int RarityID { get; set; }

        /// <summary>
        /// The weapon type level it takes to use this weapon.
        /// </summary>
        [JsonProperty("level")]
        public int Level { get; set; }

        [JsonProperty("level_id")]
        public int LevelID { get; set; }

        /// <summary>
        /// How much carrying the weapon slows its holder (pixels per second).
        /// </summary>
        [JsonProperty("weight")]
        public int Weight { get; set; }

        [JsonProperty("can_aim")]
        public bool CanAim { get; set; }

        [JsonProperty("ammo")]
        public int Ammo { get; set; }

        [JsonProperty("shoot_interval")]
        public float ShootInterval { get; set; }

        [JsonProperty("shoot_amount")]
        public int ShootAmount { get; set; }

        [JsonProperty("shoot_delay")]
        public float ShootDelay { get; set; }

        [JsonProperty("shoot_release")]
        public int ShootRelease { get; set; }

        [JsonProperty("shoot_cooldown")]
        public float ShootCooldown { get; set; }

        [JsonProperty("shoot_cooldown_delay")]
        public float ShootCooldownDelay { get; set; }

        [JsonProperty("shoot_inaccuracy")]
        public float ShootInAccuracy { get; set; }

        [JsonProperty("shoot_sway")]
        public float ShootSway { get; set; }

        [JsonProperty("burst_amount")]
        public int BurstAmount { get; set; }

        [JsonProperty("burst_interval")]
        public float BurstInterval { get; set; }

        [JsonProperty("force")]
        public float Force { get; set; }

        [JsonProperty("force_base")]
        public float ForceBase { get; set; }

        [JsonProperty("force_gravity")]
        public float ForceGravity { get; set; }

        [JsonProperty("force_accleration")]
        public float ForceAccleration { get; set; }

        [JsonProperty("force_bounce")]
        public float ForceBounce { get; set; }

        [JsonProperty("force_curve")]
        public float ForceCurve { get; set; }

        [JsonProperty("force_rotation")]
        public float ForceRotation { get; set; }

        [JsonProperty("recoil")]
        public float Recoil { get; set; }

        /// <summary>
        /// The camera shake of a shot; 0 for none.
        /// </summary>
        [JsonProperty("shoot_knockback")]
        public float ShootKnockback { get; set; }

        [JsonProperty("projectile_size")]
        public float ProjectileSize { get; set; }

        [JsonProperty("explode_time")]
        public float ExplodeTime { get; set; }

        [JsonProperty("stick_explode_time")]
        public float StickExplodeTime { get; set; }

        [JsonProperty("damage")]
        public int Damage { get; set; }

        [JsonProperty("damage_radius")]
        public float DamageRadius { get; set; }

        [JsonProperty("hit_knockback")]
        public float HitKnockback { get; set; }

        /// <summary>
        /// The weapon whose projectiles this one's fragments are; 0 for none.
        /// </summary>
        [JsonProperty("child_weapon_id")]
        public int ChildWeaponID { get; set; }

        /// <summary>
        /// The weapon this projectile comes from (a fragment's launcher); 0 for none.
        /// </summary>
        [JsonProperty("parent_weapon_id")]
        public int ParentWeaponID { get; set; }

        [JsonProperty("is_sticky")]
        public bool IsSticky { get; set; }

        [JsonProperty("is_clipping")]
        public bool IsClipping { get; set; }

        [JsonProperty("is_exploding")]
        public bool IsExploding { get; set; }

        [JsonProperty("is_incendiary")]
        public bool IsIncendiary { get; set; }

        [JsonProperty("is_fragmenting")]
        public bool IsFragmenting { get; set; }

        [JsonProperty("is_penetrating")]
        public bool IsPenetrating { get; set; }

        [JsonProperty("is_stun")]
        public bool IsStun { get; set; }

        [JsonProperty("can_gib")]
        public bool CanGib { get; set; }

        [JsonProperty("damage_mod_delta")]
        public float DamageModDelta { get; set; }

        [JsonProperty("fire_rate_mod_delta")]
        public float FireRateModDelta { get; set; }

        [JsonProperty("range_mod_delta")]
        public float RangeModDelta { get; set; }

        [JsonProperty("accuracy_mod_delta")]
        public float AccuracyModDelta { get; set; }

        [JsonProperty("mobility_mod_delta")]
        public float MobilityModDelta { get; set; }
    }
}
