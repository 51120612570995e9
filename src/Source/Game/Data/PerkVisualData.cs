/*
 * Stores a perk's audio as a Unity asset set in the inspector, giving both an effect sound and a
 * voice sound for each of two moments, ready and deploy, all exposed read-only.
 */
using UnityEngine;
using Source.Core.Audio;
using Source.Game.UI;

namespace Source.Game.Data
{
    [CreateAssetMenu( menuName = "Data/Perk Visual" )]
    public sealed class PerkVisualData : EquippableVisualData
    {
        /// <summary>
        /// The Audio header only groups these four fields in the inspector.
        /// </summary>
        [Header( "Audio" )]
        [SerializeField]
        private AudioEvent _readyEffectAudio;

        [SerializeField]
        private AudioEvent _readyVOAudio;

        [SerializeField]
        private AudioEvent _deployEffectAudio;

        [SerializeField]
        private AudioEvent _deployVOAudio;

        public AudioEvent ReadyEffectAudio => _readyEffectAudio;
        
        public AudioEvent ReadyVOAudio => _readyVOAudio;

        public AudioEvent DeployEffectAudio => _deployEffectAudio;

        public AudioEvent DeployVOAudio => _deployVOAudio;
    }
}
