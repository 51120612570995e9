/*
 * Describes how a projectile looks and sounds as an inspector-edited asset. It holds effect data
 * for a mid-air explosion, a bounce and a collision explosion, plus two stuck effects chosen by
 * whether the target is the local player. It also keeps a moving sound and the prefab used in
 * game.
 */
using UnityEngine;
using Source.Core.Audio;
using Source.Game.Objects.Projectiles;

namespace Source.Game.Data
{
    [CreateAssetMenu( menuName = "Data/Projectile Visual" )]
    public sealed class ProjectileVisualData : Visual
    {
        [SerializeField]
        [Tooltip("Data when the projectile explodes in mid air")]
        private VisualEffectData _explosion;

        [SerializeField]
        [Tooltip("Data when the projectile collides and does not explode")]
        private VisualEffectData _bounce;

        [SerializeField]
        [Tooltip("Data when the projectile collides and explodes")]
        private VisualEffectData _collisionExplosion;

        [SerializeField]
        private AudioEvent _movingAudio;

        /// <summary>
        /// Typed as ProjectileFacade, so the inspector only accepts objects carrying that
        /// component.
        /// </summary>
        [SerializeField]
        private ProjectileFacade _inGamePrefab;

        [SerializeField]
        [Tooltip("Data when the projectile gets stuck to a non-local player")]
        private VisualEffectData _stuckEffect;

        [SerializeField]
        [Tooltip( "Data when the projectile gets stuck to the local player" )]
        private VisualEffectData _stuckEffectLocalPlayer;

        /// <summary>
        /// MidAirExplosion reads the field named _explosion; its tooltip marks it as the mid-air
        /// case, distinct from CollisionExplosion.
        /// </summary>
        public VisualEffectData MidAirExplosion => _explosion;
        public VisualEffectData Bounce => _bounce;
        public VisualEffectData CollisionExplosion => _collisionExplosion;
        public AudioEvent MovingAudio => _movingAudio;
        public ProjectileFacade InGamePrefab => _inGamePrefab;
        public VisualEffectData StuckEffect => _stuckEffect;

        public VisualEffectData StuckEffectLocalPlayer => _stuckEffectLocalPlayer;
    }
}
