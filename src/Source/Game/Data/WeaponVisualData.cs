/*
 * A ScriptableObject asset that holds a weapon's projectile visuals, audio events, effects and
 * knockback values, on top of EquippableVisualData. The fields are set in the inspector and read
 * through properties, most of them read-only. The two knockback values also have setters.
 */
using UnityEngine;

using Source.Core.Audio;
using Source.Game.UI;

namespace Source.Game.Data
{
    /// <summary>
    /// Adds a "Data/Weapon Visual" entry to the asset create menu, so designers can make one asset
    /// per weapon.
    /// </summary>
    [CreateAssetMenu(menuName = "Data/Weapon Visual")]
    public sealed class WeaponVisualData : EquippableVisualData
    {
        [SerializeField] private ProjectileVisualData   _projectile;
       
        /// <summary>
        /// Header attributes only group fields in the inspector and have no effect on serialization
        /// or on the properties.
        /// </summary>
        [Header("Audio")]
        [SerializeField] private AudioEvent             _audioStart;
        [SerializeField] private AudioEvent             _audioCharge;
        [SerializeField] private AudioEvent             _audioLoop;
        [SerializeField] private AudioEvent             _audioEnd;
        [SerializeField] private AudioEvent             _audioCooldown;

        [Header("Visual Effects")]
        [SerializeField] private VisualEffectData       _muzzleFlash;
        [SerializeField] private LightningBolt          _muzzleLightning;
        [SerializeField] private VisualEffectData       _chargeEffect;
        [SerializeField] private VisualEffectData       _shellCasings;

        [Header("Data")]
        [SerializeField] private float                      _shootKnockback;
        [SerializeField] private float                      _hitKnockback;

        [SerializeField] private PerkVisualData _perkVisualData;

        public ProjectileVisualData Projectile          => _projectile;
        public AudioEvent AudioStart                    => _audioStart;
        public AudioEvent AudioCharge                   => _audioCharge;
        public AudioEvent AudioEnd                      => _audioEnd;
        public AudioEvent AudioLoop                     => _audioLoop;
        public AudioEvent AudioCooldown                 => _audioCooldown;
        /// <summary>
        /// The setter writes into the asset instance itself. Every object that references the same
        /// asset sees the changed value, and in the editor the change is kept in the asset.
        /// </summary>
        public float ShootKnockback                     { get { return _shootKnockback; } set { _shootKnockback = value; } }
        public float HitKnockback                       { get { return _hitKnockback; } set { _hitKnockback = value; } }

        public VisualEffectData MuzzleFlash             => _muzzleFlash;
        public PerkVisualData PerkVisualData            => _perkVisualData;
        public LightningBolt MuzzleLightning            => _muzzleLightning;
        public VisualEffectData ShellCasings            => _shellCasings;
    }
}
