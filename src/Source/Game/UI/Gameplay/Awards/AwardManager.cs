/*
 * Turns kill and medal game signals into queued award events and shows each one as an animated HUD
 * element with sound, plus a running score popup. Kill and medal handlers build an AwardEventArgs
 * and hand it to the EventProcessor base through AddEvent. The base calls OnEventReady for each
 * event and OnEventQueueEmpty when the queue runs dry, and KillEvents hides everything at once.
 * Two medal widgets and two kill widgets take turns, so a new award can enter while the previous
 * one is still exiting. A kill counter carries across events and goes back to zero when the local
 * pawn despawns.
 */
using System.Collections.Generic;
using NorviRio.Core;
using Neon.Core.GameEngine;
using SBM.Logging;
using Source.Core.ZalbenexClientService;
using Source.Core.Audio;
using Source.Core.Tweens;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Game.Atlases;
using Source.Game.Objects.Pawns.Client;
using Source.Game.UI.Menus.Settings;
using UnityEngine;

namespace Source.Game.UI.Gameplay.Awards
{
    public sealed class AwardManager : EventProcessor<AwardEventArgs>
    {
        /// <summary>
        /// Seconds used when medal and kill awards enter and when everything exits after the queue
        /// empties.
        /// </summary>
        private const float TweenTime = 0.4f;

        /// <summary>
        /// Awards start at 1.5x scale and shrink to DefaultSize as they enter; EndPosition is the
        /// offset passed to every exit, 30 units straight up.
        /// </summary>
        private static readonly Vector3 ScaledUp = Vector3.one * 1.5f;
        private static readonly Vector3 DefaultSize = Vector3.one;
        private static readonly Vector3 EndPosition = Vector3.up * 30f;
        
        private LocalPawnCreatedSignal _pawnCreatedSignal;
        private readonly IDataService _dataService;
        private readonly AwardScore _awardScore;
        private readonly AwardMedal _awardMedal1;
        private readonly AwardMedal _awardMedal2;
        private readonly AwardKill _awardKill1;
        private readonly AwardKill _awardKill2;
        /// <summary>
        /// Last award that was entered, so the next event can push it out before showing its own.
        /// </summary>
        private AnimateUIElement _previousAward;
        private MedalsAtlas _medals;
        private PawnFacade _localPlayer;
        /// <summary>
        /// Running kill tally shown on kill awards; changed only in ProcessKill and reset only in
        /// OnLocalPlayerDespawned.
        /// </summary>
        private int _killCounter;
        private readonly IZalbenexClientService _armjetClientService;
        private GameKillAwardSignal _gameKilledAward;
        private GameMedalSignal _gameMedalSignal;
        private readonly ISBMLog _logger;
        private IAudioService _audioService;
        private AudioEvent _defaultMedalAudio;
        /// <summary>
        /// Optional per-medal sound overrides keyed by medal type; stays null when no AwardAudio
        /// array was supplied.
        /// </summary>
        private Dictionary<AwardMedalType, AwardAudio> _awardAudioMap;

        public AwardManager(AwardScore awardScore,
                            AwardMedal medal1,
                            AwardMedal medal2,
                            AwardKill kill1,
                            AwardKill kill2,
                            AudioEvent defaultMedalAudio,
                            AwardAudio[] awardAudio, 
                            MedalsAtlas medals,
                            IDataService dataService,
                            IZalbenexClientService zalbenexClientService,
                            LocalPawnCreatedSignal localPlayerCreatedSignal,
                            GameKillAwardSignal gameKillAwardSignal,
                            GameMedalSignal gameMedalSignal,
                            ISBMLog logger,
                            IAudioService audioService,
                            GameStateChangedSignal gameStateChanged,
                            ShowImmersionModeSignal showImmersionModeSignal)
                            : base(1.5f, 1f, gameStateChanged, showImmersionModeSignal)
        {
            _awardScore = awardScore;
            _medals = medals;
            _dataService = dataService;
            _armjetClientService = zalbenexClientService;
            _pawnCreatedSignal = localPlayerCreatedSignal;
            _gameKilledAward = gameKillAwardSignal;
            _gameMedalSignal = gameMedalSignal;
            _logger = logger;
            _awardMedal1 = medal1;
            _awardMedal2 = medal2;
            _awardKill1 = kill1;
            _awardKill2 = kill2;
            _audioService = audioService;
            _defaultMedalAudio = defaultMedalAudio;

            // A missing signal or service is only logged, never thrown, so the manager still gets
            // built but the matching awards never arrive.
            if (_pawnCreatedSignal != null)
            {
                _pawnCreatedSignal.Register(OnPlayerCreated);
            }
            else
            {
                _logger.LogError("Unable to find player created signal!");
            }
            
            if (_gameMedalSignal != null)
            {
                _gameMedalSignal.Event += OnGameEventMedal;
            }
            else
            {
                _logger.LogError("Game medal signal not found!");
            }
            
            if (_gameKilledAward != null)
            {
                _gameKilledAward.Event += OnGameEventKilled;
            }
            else
            {
                _logger.LogError("Game killed event not found!");
            }

            if (_audioService == null)
            {
                _logger.LogError("_audioService not found!");    
            }

            if (_defaultMedalAudio == null)
            {
                _logger.LogError("_defaultMedalAudio not found!");    
            }

            // When two AwardAudio entries share a medal type, the first one is kept and each later
            // one only logs a warning.
            if (awardAudio != null)
            {
                _awardAudioMap = new Dictionary<AwardMedalType, AwardAudio>();
                for (int i = 0; i < awardAudio.Length; i++)
                {
                    var medalType = awardAudio[i].MedalType;
                    if (!_awardAudioMap.ContainsKey(medalType))
                    {
                        _awardAudioMap.Add(medalType, awardAudio[i]);
                    }
                    else
                    {
                        _logger.LogWarning("Duplicate medal defined in the AwardManagerInstaller: " + medalType);
                    }
                }
            }
            else
            {
                _logger.LogError("awardAudio not found!");
            }
        }

        public override void Dispose()
        {
            // Undoes every subscription made in the constructor and in OnPlayerCreated, then drops
            // the references.
            base.Dispose();

            if (_pawnCreatedSignal != null)
            {
                _pawnCreatedSignal.UnRegister(OnPlayerCreated);
            }

            if (_gameMedalSignal != null)
            {
                _gameMedalSignal.Event -= OnGameEventMedal;    
            }
            
            if (_gameKilledAward != null)
            {
                _gameKilledAward.Event -= OnGameEventKilled;
            }

            if (_localPlayer != null)
            {
                _localPlayer.PawnDespawned -= OnLocalPlayerDespawned;
            }
            
            _pawnCreatedSignal = null;
            _gameKilledAward = null;
            _gameMedalSignal = null;
            _localPlayer = null;
            _defaultMedalAudio = null;
            _awardAudioMap = null;
            _audioService = null;
        }

        private void ProcessMedal(AwardEventArgs awardEvent)
        {
            // The medal enum value is used directly as the data-service id, and the medal's Asset
            // field picks the sprite from the atlas.
            int id = (int)awardEvent.AwardMedalType;
            var medal = _dataService.GetMedal(id);
            var medalSprite = _medals.GetSprite(medal.Asset);
            
            // Alternate the awards being displayed
            AwardMedal award = _awardMedal1.Visible ? _awardMedal2 : _awardMedal1;
            // Whichever widget is free is filled in and scaled from ScaledUp to DefaultSize over
            // TweenTime.
            award.Enter(medalSprite, medal.Name, ScaledUp, DefaultSize, TweenTime);
            PlaySoundEffects(awardEvent.AwardMedalType);
            _previousAward = award;
        }

        private void PlaySoundEffects(AwardMedalType awardMedalType)
        {
            // The default medal sound plays unless the map gives the type its own MedalAudio; a
            // voice clip plays only when the map provides one, and in that case both clips play.
            AudioEvent medalAudio = _defaultMedalAudio;
            AudioEvent voiceAudio = null;

            if (_awardAudioMap.ContainsKey(awardMedalType))
            {
                AwardAudio audioMedal = _awardAudioMap[awardMedalType];
                if (audioMedal.MedalAudio != null)
                {
                    medalAudio = audioMedal.MedalAudio;
                }

                if (audioMedal.VoiceAudio != null)
                {
                    voiceAudio = audioMedal.VoiceAudio;
                }
            }

            if(medalAudio != null)
            {
                _audioService.Play(medalAudio);
            }

            if (voiceAudio != null)
            {
                _audioService.Play(voiceAudio);
            }
        }

        private void ProcessKill(AwardEventArgs awardEvent)
        {
            string playerName = awardEvent.Alias;
            // A suicide starts the delta at -1 and any other kill at 0, and the Killed type then
            // overrides it to +1. For example, a counter of 2 goes to 3 on Killed and to 1 on a
            // suicide of another kill type.
            bool send = awardEvent.Suicide;
            int scoreDif = send ? -1 : 0;

            // Alternate the awards being displayed
            AwardKill award = _awardKill1.Visible ? _awardKill2 : _awardKill1;
            
            if (awardEvent.AwardKillType == AwardKillType.Killed)
            {
                scoreDif = 1;
            }

            // update the kill counter
            _killCounter += scoreDif;
            // The widget gets the updated counter, so the number shown is the tally after this
            // event.
            award.Enter(_killCounter, awardEvent.AwardKillType, playerName, ScaledUp, DefaultSize, TweenTime);

            _audioService.Play(AudioEventType.HUD_Kill_Confirm);
            
            _previousAward = award;
        }

        /// <summary>
        /// Runs when the base processor drops its events; passing a time of 0 makes all five
        /// widgets exit instantly.
        /// </summary>
        protected override void KillEvents()
        {
            // Animate out the awards
            _awardScore.Exit(EndPosition, Vector3.zero, 0f);
            _awardMedal1.Exit(EndPosition, Vector3.zero, 0f);
            _awardMedal2.Exit(EndPosition, Vector3.zero, 0f);
            _awardKill1.Exit(EndPosition, Vector3.zero, 0f);
            _awardKill2.Exit(EndPosition, Vector3.zero, 0f);
        }

        private void OnPlayerCreated(PawnFacade localPlayer)
        { 
            // The despawn handler is attached to each new local pawn, and Dispose detaches it from
            // the last one.
            _localPlayer = localPlayer;
            if (_localPlayer != null)
            {
                _localPlayer.PawnDespawned += OnLocalPlayerDespawned;
            }
      
        }

        private void OnLocalPlayerDespawned()
        {
            // reset the kill counter
            _killCounter = 0;
        }

        /// <summary>
        /// Runs once per dequeued event, and the previous award gets 1 second to slide up and out.
        /// </summary>
        protected override void OnEventReady(AwardEventArgs awardEvent)
        {
            // New event, hide the previous award;
            if (_previousAward != null && _previousAward.Visible)
            {
                _previousAward.Exit(EndPosition, DefaultSize, 1f);
            }
            
            // A valid medal type wins over a kill type, so an event carries at most one visual
            // award.
            if (awardEvent.AwardMedalType != AwardMedalType.Invalid)
            {
                ProcessMedal(awardEvent);
            }
            else if (awardEvent.AwardKillType != AwardKillType.Invalid)
            {
                ProcessKill(awardEvent);
            }

            // Score pops up whenever the event is worth points, even for an event with no medal or
            // kill.
            if (awardEvent.Score > 0)
            {
                // reset the score tween
                if (_awardScore.IsAnimating())
                {
                    _awardScore.StopTweens();
                }
                
                // AwardScore adds the new points to its current value, so back-to-back scores
                // stack. For example, 100 followed by 50 counts up from 100 to 150.
                _awardScore.Enter(awardEvent.Score, ScaledUp, DefaultSize, 1f);
            }
        }

        protected override void OnEventQueueEmpty()
        {
            // Once no events are left, the score exits and every widget still visible slides out
            // over TweenTime. The previous award is cleared so the next event has nothing to push
            // out.
            _awardScore.Exit(Vector3.zero, ScaledUp, TweenTime);
            _previousAward = null;
            
            if (_awardKill1.Visible)
            {
                _awardKill1.Exit(EndPosition, DefaultSize, TweenTime);
            }
                
            if(_awardKill2.Visible)
            {
                _awardKill2.Exit(EndPosition, DefaultSize, TweenTime);
            }
                
            if(_awardMedal1.Visible)
            {
                _awardMedal1.Exit(EndPosition, DefaultSize, TweenTime);
            }
                
            if(_awardMedal2.Visible)
            {
                _awardMedal2.Exit(EndPosition, DefaultSize, TweenTime);
            }
        }

        private void OnGameEventKilled(AwardKillType killType, int score, int victimID)
        {
            // Suicide means the victim is the local player; the award shows the victim's name, or
            // an empty string when the client service has no such player.
            var basePlayerController = _armjetClientService.GetPlayer(victimID);
            bool suicide = _localPlayer != null && _localPlayer.PlayerID == victimID;
            AddEvent(new AwardEventArgs(killType, score, suicide, basePlayerController != null ? basePlayerController.Name : string.Empty));
        }

        private void OnGameEventMedal(AwardMedalType medalType, int score)
        {
            AddEvent(new AwardEventArgs(medalType, score));
        }
    }
}
