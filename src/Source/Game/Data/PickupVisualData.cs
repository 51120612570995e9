/*
 * Asset, created from the Data/Pickup Visual menu, that holds a pickup's type, display name,
 * preview object, and the audio events for spawning and despawning, all exposed read-only.
 */
using NorviRio.Core;
using Source.Core.Audio;
using Source.Game.Objects.Pickups;
using UnityEngine;

namespace Source.Game.Data
{
    [CreateAssetMenu( menuName = "Data/Pickup Visual" )]
    public sealed class PickupVisualData : Visual
    {
        [SerializeField]
        private SpawnItemType _pickUpType;

        [SerializeField]
        private string _name;

        /// <summary>
        /// This field is public, so it can be set directly as well as through the inspector;
        /// PickupPreviewObject returns it.
        /// </summary>
        [SerializeField]
        public ScheduledPickupObject _pickupPreviewObject;

        [SerializeField]
        private AudioEvent _pickupSpawned;

        [SerializeField]
        private AudioEvent _pickedUpDespawned;

        public SpawnItemType PickupType => _pickUpType;

        public string Name => _name;

        public ScheduledPickupObject PickupPreviewObject => _pickupPreviewObject;

        public AudioEvent PickupSpawned => _pickupSpawned;

        public AudioEvent PickupDespawned => _pickedUpDespawned;
    }
}
