/*
 * Holds an avatar's two death sounds as a Unity asset made from the Data menu and set in the
 * inspector, with a separate sound kept for the local player.
 */
using UnityEngine;
using Source.Core.Audio;
using Source.Game.UI;

namespace Source.Game.Data
{
    [CreateAssetMenu( menuName = "Data/Avatar Visual" )]
    public sealed class AvatarVisualData : EquippableVisualData
    {
        [SerializeField]
        private AudioEvent _deathAudio;

        [SerializeField]
        private AudioEvent _localPlayerDeathAudio;

        public AudioEvent DeathAudio => _deathAudio;

        public AudioEvent LocalPlayerDeathAudio => _localPlayerDeathAudio;
    }
}
