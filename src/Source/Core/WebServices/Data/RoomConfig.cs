/*
 * The per-room tuning values, read by Json.NET as floats from snake_case keys. They cover size and
 * force scales, gravity, run, fly, jump and jet movement, health, shield, fuel, perk charge and
 * base XP. An absent key leaves its float at 0. The class only holds the values; applying them is
 * left to other code.
 */
using Newtonsoft.Json;
using System;

namespace Source.Core.WebServices.Data {
    /// <summary>
    /// The tuning of a room (a playlist names one): character movement, health, fuel, perks and XP.
    /// </summary>
    [Serializable]
    public sealed class RoomConfig : BaseData {
        [JsonProperty("player_size")]
        public float PlayerSize { get; set; }

        /// <summary>
        /// Player and weapon force scales are separate fields, so each can be tuned without the
        /// other.
        /// </summary>
        [JsonProperty("player_force_scale")]
        public float PlayerForceScale { get; set; }

        [JsonProperty("weapon_force_scale")]
        public float WeaponForceScale { get; set; }

        [JsonProperty("gravity")]
        public float Gravity { get; set; }

        [JsonProperty("run_force")]
        public float RunForce { get; set; }

        [JsonProperty("run_max_speed")]
        public float RunMaxSpeed { get; set; }

        /// <summary>
        /// The run and fly maximums each come with a separate multiplier field; this class does not
        /// multiply them.
        /// </summary>
        [JsonProperty("run_max_multiplier")]
        public float RunMaxMultiplier { get; set; }

        [JsonProperty("fly_force")]
        public float FlyForce { get; set; }

        [JsonProperty("fly_max_speed")]
        public float FlyMaxSpeed { get; set; }

        [JsonProperty("fly_max_multiplier")]
        public float FlyMaxMultiplier { get; set; }

        [JsonProperty("jump_force")]
        public float JumpForce { get; set; }

        [JsonProperty("jet_force")]
        public float JetForce { get; set; }

        [JsonProperty("jet_max_speed")]
        public float JetMaxSpeed { get; set; }

        [JsonProperty("health_max")]
        public float HealthMax { get; set; }

        /// <summary>
        /// Each spawn value is read independently of its matching max field.
        /// </summary>
        [JsonProperty("health_spawn")]
        public float HealthSpawn { get; set; }

        [JsonProperty("health_regen_delay")]
        public float HealthRegenDelay { get; set; }

        [JsonProperty("health_regen_amount")]
        public float HealthRegenAmount { get; set; }

        [JsonProperty("shield_max")]
        public float ShieldMax { get; set; }

        [JsonProperty("shield_spawn")]
        public float ShieldSpawn { get; set; }

        [JsonProperty("fuel_max")]
        public float FuelMax { get; set; }

        [JsonProperty("fuel_spawn")]
        public float FuelSpawn { get; set; }

        /// <summary>
        /// The fuel use amount and the regen delay and amount together set how fuel drains and
        /// refills; the class does no arithmetic with them.
        /// </summary>
        [JsonProperty("fuel_use_amount")]
        public float FuelUseAmount { get; set; }

        [JsonProperty("fuel_regen_delay")]
        public float FuelRegenDelay { get; set; }

        [JsonProperty("fuel_regen_amount")]
        public float FuelRegenAmount { get; set; }

        [JsonProperty("perk_charge_max")]
        public float PerkChargeMax { get; set; }

        [JsonProperty("perk_charge_amount")]
        public float PerkChargeAmount { get; set; }

        /// <summary>
        /// The perk charge amount and its multiplier are stored apart, so whatever uses them
        /// combines the two.
        /// </summary>
        [JsonProperty("perk_charge_multiplier")]
        public float PerkChargeMultiplier { get; set; }

        /// <summary>
        /// The base XP value is stored as a float like every other field here.
        /// </summary>
        [JsonProperty("xp_base")]
        public float XPBase { get; set; }
    }
}
