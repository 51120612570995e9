/*
 * Asset, created from the Data/Robot Visual menu, bundling what a robot needs on screen: its
 * in-game view model, its create and despawn audio events, its explosion effect, and a TextMeshPro
 * prefab for the player alias.
 */
using Source.Game.Objects.Robots.View;
using Source.Core.Audio;
using UnityEngine;
using TMPro;

namespace Source.Game.Data
{
    [CreateAssetMenu( menuName = "Data/Robot Visual" )]
    public sealed class RobotVisualData : VisualInfo
    {
        [SerializeField]
        private RobotView _inGameModel;

        [SerializeField]
        private AudioEvent _createAudioEvent;

        [SerializeField]
        private AudioEvent _despawnAudioEvent;

        [SerializeField]
        private VisualEffectData _explosionEffect;

        [SerializeField]
        private TextMeshPro _aliasName;
        
        /// <summary>
        /// The serialized field is named _aliasName, but it is exposed under the name
        /// PlayerAliasPrefab.
        /// </summary>
        public TextMeshPro PlayerAliasPrefab => _aliasName;

        public RobotView InGameModel => _inGameModel;
        
        public AudioEvent CreateAudioEvent => _createAudioEvent;
        
        public AudioEvent DespawnAudioEvent => _despawnAudioEvent;

        public VisualEffectData ExplosionEffect => _explosionEffect;
    }
}
