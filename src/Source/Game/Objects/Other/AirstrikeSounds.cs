/*
 * Plays an airstrike voice line chosen by who called the strike relative to the local player.
 * Initialize subscribes to the airstrike-started signal. Dispose unsubscribes and clears the
 * field, so a second Dispose does nothing.
 */
using System;
using NorviRio.Core;
using SBM;
using SBM.DependencyInjection;
using Source.Core.ZalbenexClientService;
using Source.Core.Audio;
using Source.Game.Factories;
using UnityEngine;

namespace Source.Game.Objects.Other
{
    public sealed class AirstrikeSounds : SBMBehaviour, IInitialize, IDisposable
    {
        [SerializeField] private AudioEvent _airstrikeInboundVO;
        [SerializeField] private AudioEvent _friendlyAirstrikeInboundVO;
        [SerializeField] private AudioEvent _enemyAirstrikeInboundVO;

        [Inject] public AirstrikeStartedSignal AirstrikeStartedSignal
        {
            set { _airstrikeStartedSignal = value; }
        }

        [Inject] public IAudioService AudioService
        {
            set { _audioService = value; }
        }

        [Inject] public IZalbenexClientService ZalbenexClientService
        {
            set { _clientService = value; }
        }

        private AirstrikeStartedSignal _airstrikeStartedSignal;
        private IAudioService _audioService;
        private IZalbenexClientService _clientService;

        public void Initialize()
        {
            if (_airstrikeStartedSignal != null)
            {
                _airstrikeStartedSignal.Event += OnAirstrikeStarted;
            }
        }

        public void Dispose()
        {
            if (_airstrikeStartedSignal != null)
            {
                _airstrikeStartedSignal.Event -= OnAirstrikeStarted;
            }
            _airstrikeStartedSignal = null;
        }

        public void OnAirstrikeStarted(BasePlayerController player)
        {
            AudioEvent clip = _airstrikeInboundVO;

            // The owner gets the generic line, and so does any caller when there is no local
            // player. A teammate of the local player gets the friendly line, and anyone else gets
            // the enemy line.
            if (player.IsOwner || _clientService.GameInstance.LocalPlayer == null)
            {
                clip = _airstrikeInboundVO;
            }
            else if(player.CompareTeam(_clientService.GameInstance.LocalPlayer))
            {
                clip = _friendlyAirstrikeInboundVO;
            }
            else
            {
                clip = _enemyAirstrikeInboundVO;
            }

            // An unassigned clip skips playback; for example, leaving the enemy line empty
            // silences enemy airstrikes.
            if (clip != null)
            {
                // Played at the world origin, with IsOwner passed as the third argument.
                _audioService.Play(clip, Vector3.zero, player.IsOwner);
            }
        }
    }
}
