/*
 * Spawns a pooled floating damage number when a player-damaged signal involves the local player as
 * victim or attacker. It also plays a hit-confirm sound when the local player hits someone on
 * another team. The container passes all dependencies to the constructor, which subscribes to both
 * signals. Dispose unsubscribes them and clears the pool. _show gates spawning and is switched by
 * ShowDamageNumberSignal.
 */
using NorviRio.Core;
using Source.Core.ZalbenexClientService;
using Source.Core.Audio;
using Source.Core.Util;
using Source.Core.Tweens;
using Source.Core.WebServices;
using System;
using SBM.Logging;
using UnityEngine;

namespace Source.Game.UI.Gameplay.DamageNumbers
{
    /// <summary>
    /// Handles the generation of a damage number.
    /// </summary>
    public sealed class DamageNumberService : IDisposable
    {
        /// <summary>
        /// Offsets are in world units. The start is raised 3 above the hit point and jittered by up
        /// to ±1 in x and ±0.5 in y, and the end sits 1 above the start.
        /// </summary>
        private const float DamageNumberYStartOffSet = 3f;
        private const float DamageNumberYEndOffSet = 1f;
        private const float DamageNumberXOffSet = 1f;
        private const float DamageNumberYOffSet = 0.5f;

        private ISBMLog _logger;
        private DamageNumberFactory _damageNumberFactory;
        private ShowDamageNumberSignal _showDamageNumberSignal;
        private bool _show;

        private IDataService _dataService;
        private PlayerDamagedSignal _playerDamagedSignal;

        /// <summary>
        /// Scratch vectors that each damage event overwrites in full before use.
        /// </summary>
        private Vector2 _startPosition;
        private Vector2 _randomOffset;
        private CustomColors _customColours;
        private IAudioService _audioService;

        public DamageNumberService(
            ISBMLog logger,
            DamageNumberFactory factory,
            ShowDamageNumberSignal showDamageNumberSignal,
            IDataService dataService,
            PlayerDamagedSignal playerDamagedSignal,
            CustomColors customColors,
            IAudioService audioService)
        {
            _logger = logger;

            _damageNumberFactory = factory;
            _showDamageNumberSignal = showDamageNumberSignal;
            _dataService = dataService;
            _playerDamagedSignal = playerDamagedSignal;
            _customColours = customColors;
            _audioService = audioService;

            // Numbers show by default until ShowDamageNumberSignal turns them off.
            _show = true;

            if (_showDamageNumberSignal != null) _showDamageNumberSignal.Event += OnShowDamageNumbers;
            else _logger.LogError("Show damage number signal not found!");

            if (_damageNumberFactory == null) _logger.LogError("Damage number factory not found!");
            if (_dataService == null) _logger.LogError("Data service not found!");

            if (_playerDamagedSignal != null) _playerDamagedSignal.Event += OnPlayerDamaged;
            else _logger.LogError("Player damaged signal not found!");

            if (_customColours == null) _logger.LogError("Custom colours not found!");
            if (_audioService == null) _logger.LogError("_audioService not found!");
        }

        /// <summary>
        /// Unbind signals and dispose.
        /// </summary>
        public void Dispose()
        {
            // Clears the pool before the reference is dropped.
            if (_damageNumberFactory != null)
                _damageNumberFactory.Clear();

            if (_showDamageNumberSignal != null)
                _showDamageNumberSignal.Event -= OnShowDamageNumbers;

            if (_playerDamagedSignal != null)
                _playerDamagedSignal.Event -= OnPlayerDamaged;
 
            _showDamageNumberSignal = null;
            _damageNumberFactory = null;
            _playerDamagedSignal = null;
            _customColours = null;
        }

        /// <summary>
        /// Turn "damage numbers" off or on.
        /// </summary>
        /// <param name="show"></param>
        private void OnShowDamageNumbers(bool show)
        {
            _show = show;
        }

        //For weapons damage number
        private void OnPlayerDamaged(BasePlayerController victim, BasePlayerController instigator, Neon.Core.GameEngine.GameEntity hitEntity, int damage)
        {
            // Damage of 0 or less, or a missing victim or attacker, spawns nothing.
            if (_show && victim != null && instigator != null && damage > 0)
            {
                //Make sure the local player is the instigator or the player getting damaged
                if (instigator.IsOwner || victim.IsOwner)
                {
                    bool victimIsLocal = victim.IsOwner;
                    var instigatorNumber = _damageNumberFactory.Spawn();
                    // Starts from the victim's controlled entity, then switches to the hit
                    // entity's position if that entity is movable.
                    _startPosition.x = victim.ControlledEntity.Position.X;
                    _startPosition.y = victim.ControlledEntity.Position.Y;

                    if (hitEntity is IMoveableEntity hitMoveable)
                    {
                        _startPosition.x = hitMoveable.Position.X;
                        _startPosition.y = hitMoveable.Position.Y;
                    }

                    // If the hit point is (10, 2) and the jitter is (0.4, -0.2), the start becomes
                    // (10.4, 4.8) and the end becomes (10.4, 5.8).
                    _randomOffset.x = UnityEngine.Random.Range(-DamageNumberXOffSet, DamageNumberXOffSet);
                    _randomOffset.y = UnityEngine.Random.Range(-DamageNumberYOffSet, DamageNumberYOffSet);
                    _startPosition.y += DamageNumberYStartOffSet;
                    _startPosition.x += _randomOffset.x;
                    _startPosition.y += _randomOffset.y;
                    // _randomOffset is reused as the travel vector, so the number rises straight
                    // up by 1.
                    _randomOffset.x = 0;
                    _randomOffset.y = DamageNumberYEndOffSet;
                    // The colour depends on whether the local player took the damage or dealt it.
                    instigatorNumber.ShowDamage(_startPosition, _startPosition + _randomOffset, damage, victimIsLocal ? _customColours.DamagedRecieved : _customColours.DamageDealt);

                    // The hit-confirm sound needs a local attacker and a victim on another team,
                    // and plays at the number's start position.
                    if (instigator != null && instigator.IsOwner && !victim.CompareTeam(instigator))
                    {
                        _audioService.Play(AudioEventType.HUD_Hit_Confirm, _startPosition);
                    }
                }
            }
        }
    }
}
