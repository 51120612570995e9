/*
 * Holds effect name strings as shared static fields, grouped under comments by feature; every
 * value is spelled exactly like its field name.
 */
namespace Source.Game.VisualEffects
{
    /// <summary>
    /// The fields are static readonly rather than const, so their values are read at run time
    /// instead of being copied into the code that uses them. The class keeps no collection of the
    /// names, so anything that needs all of them must list them itself.
    /// </summary>
    public static class EffectNames
    {
        /// <summary>
        /// Changing a value changes the string wherever this field is used, while renaming the
        /// field alone leaves the string unchanged.
        /// </summary>
        public static readonly string BloodParticle = "BloodParticle";
        public static readonly string FireParticle = "FireParticle";
        public static readonly string GlowParticle = "GlowParticle";
        public static readonly string GoldTrail = "GoldTrail";
        public static readonly string WhiteGlow = "WhiteGlow";
        public static readonly string SparkParticle = "SparkParticle";
        public static readonly string SmokeParticle = "SmokeParticle";
        public static readonly string SmokeJump = "SmokeJump";
        public static readonly string BloodBurst = "BloodBurst";
        public static readonly string BloodSquib = "BloodSquib";
        public static readonly string Debris = "Debris";
        public static readonly string PlasmaBurst = "PlasmaBurst";
        public static readonly string Explosion1 = "Explosion1";
        public static readonly string Explosion2 = "Explosion2";
        public static readonly string StunBlast = "StunBlast";
        public static readonly string StunLoopPlayer = "StunLoopPlayer";
        public static readonly string FireLoop = "FireLoop";
        public static readonly string Propane = "Propane";
        public static readonly string GooExplosion = "GooExplosion";
        public static readonly string Ricochet = "Ricochet";

        // Jetpack
        public static readonly string JetpackLoop = "JetpackLoop";
        public static readonly string JetpackIntro = "JetpackIntro";
        public static readonly string JetpackOutro = "JetpackOutro";
        public static readonly string PlayerShieldLoop = "PlayerShieldLoop";

        // Player Spawn Pod
        public static readonly string SpawnPodDrill = "SpawnPodDrill";
        public static readonly string SpawnPodBase = "SpawnPodBase";

        // Player Avatar
        public static readonly string AvatarShadow = "AvatarShadow";
        public static readonly string AvatarNemesisGlow = "AvatarNemesisGlow";

        // Pickups
        public static readonly string PickupAmmo = "PickupAmmo";
        public static readonly string PickupArmor = "PickupArmor";
        public static readonly string PickupHealth = "PickupHealth";
        public static readonly string PickupInvisibility = "PickupInvisibility";
        public static readonly string PickupDoubleDamage = "PickupDoubleDamage";
        /// <summary>
        /// The flag effect names sit in the pickup group.
        /// </summary>
        public static readonly string FlagOwn = "FlagOwn";
        public static readonly string FlagEnemy = "FlagEnemy";

        // Gold Vehicle
        public static readonly string GoldSpin = "GoldSpin";
        public static readonly string GlowGoldSpin = "GlowGoldSpin";
        public static readonly string GoldSparkle = "GoldSparkle";

        // Jumper
        public static readonly string Jumper = "Jumper";
        public static readonly string PortalOver = "PortalOver";
        public static readonly string PortalUnder = "PortalUnder";
        /// <summary>
        /// The barrel and control point names share the Jumper group.
        /// </summary>
        public static readonly string RedBarrel = "RedBarrel";
        public static readonly string ControlPoint = "ControlPoint";

        // Drone Assault
        public static readonly string DroneAssaultBase = "DroneAssaultBase";
        public static readonly string DroneAssaultBarrel = "DroneAssaultBarrel";

        // Neon Power
        public static readonly string SentryBase = "SentryBase";
        public static readonly string SentryBarrel = "SentryBarrel";
    }
}
