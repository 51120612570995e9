/*
 * An asset holding the prefabs for per-player attachments, each exposed through a read-only
 * property. They are a name label, a chat bubble, a fuel gauge, an ammo circle, spawn and stuck
 * indicators, a shadow and a jetpack effect.
 */
using Source.Game.VisualEffects.Player;
using UnityEngine;

namespace Source.Game.UI.Gameplay.Player
{
	/// <summary>
	/// Adds a Data/Player Attachments entry to the asset creation menu.
	/// </summary>
	[CreateAssetMenu(menuName = "Data/Player Attachments")]
    public sealed class PlayerAttachements : ScriptableObject
    {
        /// <summary>
        /// Each prefab is assigned in the inspector and handed out unchanged by the matching
        /// property.
        /// </summary>
        [SerializeField] TMPro.TextMeshPro      _aliasNamePrefab;
        [SerializeField] PlayerChatUI           _chatMessagePrefab;
        [SerializeField] FuelGauge              _fuelGaugePrefabs;
        [SerializeField] AmmoCircle             _ammoCirclePrefab;
        [SerializeField] SpawnIndicator         _spawnIndicatorPrefab;
        [SerializeField] StuckIndicator         _stuckIndicatorPrefab;
        [SerializeField] ActorShadow            _actorShadowPrefab;
        [SerializeField] JetpackEffect          _jetPackEffectPrefab;

        public TMPro.TextMeshPro AliasNamePrfab => _aliasNamePrefab;
        public PlayerChatUI ChatMessagePrefab => _chatMessagePrefab;
        public FuelGauge FuelGaugePrefab => _fuelGaugePrefabs;
        public AmmoCircle AmmoCirclePrefab => _ammoCirclePrefab;
        public SpawnIndicator SpawnIndicatorPrefab => _spawnIndicatorPrefab;
        public StuckIndicator StuckIndicatorPrefab => _stuckIndicatorPrefab;
        public ActorShadow ActorShadowPrefab => _actorShadowPrefab;
        public JetpackEffect JetPackEffectPrefab => _jetPackEffectPrefab;
    }
}
