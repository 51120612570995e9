/*
 * Turns gameplay signals into short on-screen rich-text messages: kill sprees, spree ends,
 * power-up pickups, bounty changes and bomb events. Each handler wraps its data in a
 * GlobalNotificationArgs and queues it on the EventProcessor base with AddEvent. OnEventReady
 * receives each queued item, builds a colour-tagged string and animates it in on one of two text
 * elements while the previous message animates out. The local pawn, once its signal arrives,
 * decides how player names are coloured. Dispose unhooks the handlers and drops every reference.
 */
using NorviRio.Core;
using Neon.Core.GameEngine;
using SBM.DependencyInjection.Signals;
using SBM.Logging;
using Source.Core.ZalbenexClientService;
using Source.Core.Tweens;
using Source.Core.Util;
using Source.Game.Data;
using Source.Game.Objects.Pawns.Client;
using Source.Game.UI.Menus.Settings;
using UnityEngine;
using static Source.Core.Util.ColorExtension;

namespace Source.Game.UI.Gameplay.GlobalNotifications
{
    public sealed class GlobalNotifications : EventProcessor<GlobalNotificationArgs>
    {
        #region Constants
        /// <summary>
        /// New messages start at 1.5 times normal size and shrink to EndScale, which is 1x, over
        /// TweenTime with cubic-out easing.
        /// </summary>
        private static readonly Vector3 StartScale = Vector3.one * 1.5f;
        private static readonly Vector3 EndScale = Vector3.one;
        /// <summary>
        /// ExitPosition is passed to every Exit call, both the timed exits and the instant clear in
        /// KillEvents.
        /// </summary>
        private static readonly Vector3 ExitPosition = Vector3.zero;
        private static readonly Vector3 ExitScale = Vector3.one;

        private const float TweenTime = 1f;
        /// <summary>
        /// Templates put the '#' in front of each colour slot, so the hex strings passed in carry
        /// no '#'. Colour and name alternate: {0}/{1} are the first colour and name, {2}/{3} the
        /// second colour and name or pickup.
        /// </summary>
        private const string KillingSpreeFormat = "<color=#{0}>{1}</color> is {2}";
        private const string KillingSpreeEndedFormat = "<color=#{0}>{1}</color> ended <color=#{2}>{3}</color>'s spree";
        private const string KillingSpreeSuicideFormat = "<color=#{0}>{1}</color> ended their own spree";
        private const string PickupActivatedFormat = "<color=#{0}>{1}</color> picked up <color=#{2}>{3}</color>";
        private const string BountyAvailableFormat = "BOUNTY <color=#{0}>ACTIVE</color>";
        private const string BountyCompletedFormat = "BOUNTY TARGET <color=#{0}>ELIMINATED</color>";
        private const string BountyExpiredFormat = "BOUNTY <color=#{0}>EXPIRED</color>";
        private const string BountyLeftFormat = "BOUNTY <color=#{0}>ESCAPED</color>";
        private const string BombPickedUpFormat = "<color=#{0}>{1}</color> GRABBED THE BOMB";
        private const string BombDroppedFormat = "<color=#{0}>{1}</color> DROPPED THE BOMB";
        private const string BombScoredFormat = "<color=#{0}>{1}</color> SCORED";
        private const string BombResetFormat = "BOMB RESET";
        const EasingTypes TweenEase = EasingTypes.CubicOut;
        #endregion

        /// <summary>
        /// Bounty messages need no player data, so they are formatted once in the constructor and
        /// reused for every bounty event.
        /// </summary>
        private readonly string _bountyAvailableActual;
        private readonly string _bountyCompletedActual;
        private readonly string _bountyExpiredActual;
        private readonly string _bountyLeftActual;

        /// <summary>
        /// Set by OnLocalPlayerCreated and null until then; whether it is set changes how
        /// GetColorHex picks colours.
        /// </summary>
        private PawnFacade _localPlayer;
        private LocalPawnCreatedSignal _localPlayerCreated;
        private ISBMLog _logger;
        private GameKillAwardSignal _gameKilledAward;
        private GameMedalSignal _gameMedalSignal;
        private SpreeStartedSignal _spreeStartedSignal;
        private SpreeEndedSignal _spreeEndedSignal;
        private CustomColors _customColours;
        /// <summary>
        /// Two text elements are used in turn so one can show a new message while the other exits.
        /// </summary>
        private GlobalNotificationText _text1;
        private GlobalNotificationText _text2;
        /// <summary>
        /// The element that last received text; OnEventReady exits it before showing the next
        /// message.
        /// </summary>
        private AnimateUIElement _previousText;
        private PawnKilledSignal _pawnKilledSignal;
        private PickupDespawnedSignal _pickupSignal;
        private BountyAvailableSignal _bountyAvailableSignal;
        private BountyCompletedSignal _bountyCompletedSignal;
        private BountyLostSignal _bountyLostSignal;

        private BombPickedUpSignal _bombPickedUpSignal;
        private BombDroppedSignal _bombDroppedSignal;
        private BombScoredSignal _bombScoredSignal;
        private BombResetSignal _bombResetSignal;

        private IVisualDataService _visualDataService;

        /// <summary>
        /// Stores every dependency, precomputes the bounty strings and subscribes each handler.
        /// Some signals are subscribed with Event += and the bounty and bomb signals with Register.
        /// A missing signal is logged and skipped instead of throwing, so the notifier still reacts
        /// to the signals that were supplied.
        /// </summary>
        public GlobalNotifications(ISBMLog logger,
            LocalPawnCreatedSignal localPlayerCreatedSignal,
            GameKillAwardSignal gameKillAward,
            GameMedalSignal gameMedalSignal,
            SpreeStartedSignal spreeStartedSignal,
            SpreeEndedSignal spreeEndedSignal,
            CustomColors customColors,
            GlobalNotificationText text1,
            GlobalNotificationText text2,
            PawnKilledSignal playerKilledSignal,
            PickupDespawnedSignal pickupSignal,
            BountyAvailableSignal bountyAvailableSignal,
            BountyCompletedSignal bountyCompletedSignal,
            BountyLostSignal bountyLostSignal,
            BombPickedUpSignal bombPickedUpSignal,
            BombDroppedSignal bombDroppedSignal,
            BombScoredSignal bombScoredSignal,
            BombResetSignal bombResetSignal,
            IVisualDataService visualDataService,
            GameStateChangedSignal gameStateChangedSignal,
            ShowImmersionModeSignal showImmersionModeSignal) : base(0.1f, 2f, gameStateChangedSignal, showImmersionModeSignal)
        {
            _logger = logger;
            _localPlayerCreated = localPlayerCreatedSignal;
            _gameKilledAward = gameKillAward;
            _gameMedalSignal = gameMedalSignal;
            _spreeStartedSignal = spreeStartedSignal;
            _spreeEndedSignal = spreeEndedSignal;
            _customColours = customColors;
            _text1 = text1;
            _text2 = text2;
            _pawnKilledSignal = playerKilledSignal;
            _pickupSignal = pickupSignal;
            _bountyAvailableSignal = bountyAvailableSignal;
            _bountyCompletedSignal = bountyCompletedSignal;
            _bountyLostSignal = bountyLostSignal;
            _visualDataService = visualDataService;

            // Green is used for the active and eliminated bounty messages, red for the expired and
            // escaped ones.
            var greenHex = _customColours.Green.ToHex();
            var redHex = _customColours.Red.ToHex();

            _bountyAvailableActual = string.Format(BountyAvailableFormat, greenHex);
            _bountyCompletedActual = string.Format(BountyCompletedFormat, greenHex);
            _bountyExpiredActual = string.Format(BountyExpiredFormat, redHex);
            _bountyLeftActual = string.Format(BountyLeftFormat, redHex);

            _bombPickedUpSignal = bombPickedUpSignal;
            _bombDroppedSignal = bombDroppedSignal;
            _bombScoredSignal = bombScoredSignal;
            _bombResetSignal = bombResetSignal;

            if (_localPlayerCreated != null)
            {
                _localPlayerCreated.Event += OnLocalPlayerCreated;
            }
            else
            {
                _logger.LogError("Local player created not found!");
            }

            if (_gameKilledAward != null)
            {
                _gameKilledAward.Event += OnGameKilledAward;
            }
            else
            {
                _logger.LogError("Game Killed award not found!");
            }

            if (_gameMedalSignal != null)
            {
                _gameMedalSignal.Event += OnGameMedalAwarded;
            }
            else
            {
                _logger.LogError("Game medal not found!");
            }

            if (_spreeStartedSignal != null)
            {
                _spreeStartedSignal.Event += OnSpreeStarted;
            }
            else
            {
                _logger.LogError("Spree started signal not found!");
            }

            if (_customColours == null)
            {
                _logger.LogError("Custom colours not found!");
            }

            if (_text1 == null)
            {
                _logger.LogError("Text1 not found!");
            }

            if (_text2 == null)
            {
                _logger.LogError("Text2 not found!");
            }

            if (_spreeEndedSignal != null)
            {
                _spreeEndedSignal.Event += OnSpreeEndedSignal;
            }
            else
            {
                _logger.LogError("Spree ended signal not found!");
            }

            if (_pawnKilledSignal != null)
            {
                _pawnKilledSignal.Event += OnPlayerKilledSignal;
            }
            else
            {
                _logger.LogError("Player killed signal not found!");
            }

            if (_pickupSignal != null)
            {
                _pickupSignal.Event += OnPickedUp;
            }
            else
            {
                _logger.LogError("Pickup signal not found!");
            }

            if (_bountyAvailableSignal != null)
            {
                _bountyAvailableSignal.Register(OnBountyAvailable);
            }
            else
            {
                _logger.LogError("Bounty Available Signal Failed to be injected");
            }

            if (_bountyCompletedSignal != null)
            {
                _bountyCompletedSignal.Register(OnBountyCompleted);
            }
            else
            {
                _logger.LogError("Bounty Completed Signal Failed to be injected");
            }

            if (_bountyLostSignal != null)
            {
                _bountyLostSignal.Register(OnBountyLost);
            }
            else
            {
                _logger.LogError("Bounty Lost Signal Failed to be injected");
            }

            if (_bombPickedUpSignal != null)
            {
                _bombPickedUpSignal.Register(OnBombPickedUp);
            }
            else
            {
                _logger.LogError("Bomb Picked Up Signal Failed to be injected");
            }

            if (_bombDroppedSignal != null)
            {
                _bombDroppedSignal.Register(OnBombDropped);
            }
            else
            {
                _logger.LogError("Bomb Dropped Signal Failed to be injected");
            }

            if (_bombScoredSignal != null)
            {
                _bombScoredSignal.Register(OnBombScored);
            }
            else
            {
                _logger.LogError("Bomb Scored Signal Failed to be injected");
            }

            if (_bombResetSignal != null)
            {
                _bombResetSignal.Register(OnBombReset);
            }
            else
            {
                _logger.LogError("Bomb Reset Signal Failed to be injected");
            }

            if (_visualDataService == null)
            {
                _logger.LogError("Visual data service not found!");
            }
        }

        /// <summary>
        /// Runs the base dispose first, then unhooks each handler and nulls all references. Nothing
        /// here should be called after Dispose.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            if (_localPlayerCreated != null)
            {
                _localPlayerCreated.Event -= OnLocalPlayerCreated;
            }

            if (_gameKilledAward != null)
            {
                _gameKilledAward.Event -= OnGameKilledAward;
            }

            if (_gameMedalSignal != null)
            {
                _gameMedalSignal.Event -= OnGameMedalAwarded;
            }

            if (_spreeStartedSignal != null)
            {
                _spreeStartedSignal.Event -= OnSpreeStarted;
            }

            if (_spreeEndedSignal != null)
            {
                _spreeEndedSignal.Event -= OnSpreeEndedSignal;
            }

            if (_pawnKilledSignal != null)
            {
                _pawnKilledSignal.Event -= OnPlayerKilledSignal;
            }

            if (_pickupSignal != null)
            {
                _pickupSignal.Event -= OnPickedUp;
            }

            if (_bountyAvailableSignal != null)
            {
                _bountyAvailableSignal.Event -= OnBountyAvailable;
            }

            if (_bountyCompletedSignal != null)
            {
                _bountyCompletedSignal.Event -= OnBountyCompleted;
            }

            if (_bountyLostSignal != null)
            {
                _bountyLostSignal.Event -= OnBountyLost;
            }

            if (_bombPickedUpSignal != null)
            {
                _bombPickedUpSignal.UnRegister(OnBombPickedUp);
            }

            if (_bombDroppedSignal != null)
            {
                _bombDroppedSignal.UnRegister(OnBombDropped);
            }

            if (_bombScoredSignal != null)
            {
                _bombScoredSignal.UnRegister(OnBombScored);
            }

            if (_bombResetSignal != null)
            {
                _bombResetSignal.UnRegister(OnBombReset);
            }

            _gameMedalSignal = null;
            _gameKilledAward = null;
            _localPlayer = null;
            _localPlayerCreated = null;
            _customColours = null;
            _text1 = null;
            _text2 = null;
            _spreeStartedSignal = null;
            _spreeEndedSignal = null;
            _pawnKilledSignal = null;
            _pickupSignal = null;
            _bountyAvailableSignal = null;
            _bountyCompletedSignal = null;
            _bountyLostSignal = null;
            _bombPickedUpSignal = null;
            _bombDroppedSignal = null;
            _bombScoredSignal = null;
            _bombResetSignal = null;
            _visualDataService = null;

        }

        /// <summary>
        /// Spree names exist only for exact streak counts: 3, 6, 10, 20 and 25. Any other count,
        /// such as 4 or 7, gives an empty string, and OnEventReady then shows nothing for that
        /// event.
        /// </summary>
        private static string GetSpreeText(int kills) => kills switch
        {
            3  => "on a Killing Spree",
            6  => "on a Rampage",
            10 => "Unstoppable",
            20 => "Super Natural",
            25 => "a Doomslayer",
            _  => string.Empty
        };

        /// <summary>
        /// The local player's own name is yellow, players on the local player's team blue, and
        /// everyone else red. Players are matched by PlayerID, not by reference. Before the local
        /// pawn is known, team Blue is blue and other teams red. With no local pawn and no player,
        /// the Invalid colour is returned.
        /// </summary>
        private string GetColorHex(BasePlayerController player)
        {
            var color = _customColours.Invalid;
            if (_localPlayer != null && player is not null && player.PlayerID == _localPlayer.PlayerID)
            {
                color = _customColours.Yellow;
            }
            else if (_localPlayer != null)
            {
                color = player.CompareTeam(_localPlayer.Team) ? _customColours.Blue : _customColours.Red;
            }
            else if (player != null)
            {
                color = player.CompareTeam(GameTeam.Blue) ? _customColours.Blue : _customColours.Red;
            }

            return color.ToHex();
        }

        /// <summary>
        /// Maps a pickup type to its text colour hex. An unlisted type logs a warning and returns
        /// an empty string.
        /// </summary>
        private string GetPickupColor(SpawnItemType pickupType)
        {
            var hex = string.Empty;
            switch (pickupType)
            {
                case SpawnItemType.DoubleDamage:
                    hex = _customColours.DoubleDamageText.ToHex();
                    break;
                case SpawnItemType.Health:
                    hex = _customColours.HealthText.ToHex();
                    break;
                case SpawnItemType.Invisibility:
                    hex = _customColours.InvisibilityText.ToHex();
                    break;
                case SpawnItemType.Shields:
                    hex = _customColours.ShieldText.ToHex();
                    break;
                default:
                    _logger.LogWarning("Invalid pickupType to convert to hex: {0}", pickupType);
                    break;
            }

            return hex;
        }

        /// <summary>
        /// Clears both texts at once. The zero-length exit tween removes them without the timed
        /// animation used in OnEventQueueEmpty.
        /// </summary>
        protected override void KillEvents()
        {
            _text1.Exit(ExitPosition, EndScale, 0f, EasingTypes.CubicOut);
            _text2.Exit(ExitPosition, EndScale, 0f, EasingTypes.CubicOut);
        }

        /// <summary>
        /// When nothing is left to show, any visible message animates out over TweenTime.
        /// </summary>
        protected override void OnEventQueueEmpty()
        {
            if (_text1.Visible)
            {
                _text1.Exit(ExitPosition, ExitScale, TweenTime, EasingTypes.CubicOut);
            }

            if (_text2.Visible)
            {
                _text2.Exit(ExitPosition, ExitScale, TweenTime, EasingTypes.CubicOut);
            }
        }

        protected override void OnEventReady(GlobalNotificationArgs data)
        {
            // The previous message exits before the event type is examined. An event that ends up
            // with empty text therefore still removes the old message.
            if (_previousText != null && _previousText.Visible)
            {
                _previousText.Exit(ExitPosition, ExitScale, TweenTime, EasingTypes.CubicOut);
            }

            // If _text1 still reports Visible, the message goes to _text2; in every other case
            // _text1 is used.
            var newText = _text1.Visible ? _text2 : _text1;
            var actual = string.Empty;
            var player = data.Player;
            switch (data.Type)
            {
                case GlobalNotificationType.KillStreak:
                    // Uses the player's live KillStreak when it is at least 3, otherwise the
                    // streak carried in the event. For example, a live streak of 6 gives "on a
                    // Rampage". A live streak of 0 with an event streak of 3 gives "on a Killing
                    // Spree".
                    var playerKillstreak = player.KillStreak < 3 ? data.CurrentStreak : player.KillStreak;
                    var spreeText = GetSpreeText(playerKillstreak);
                    if (!string.IsNullOrEmpty(spreeText))
                    {
                        actual = string.Format(KillingSpreeFormat, GetColorHex(player), player.Name, spreeText);
                    }

                    break;
                case GlobalNotificationType.KillStreakEnded:
                    var instigator = data.Instigator;
                    // When Player is null, only the Instigator is named, with the "ended their own
                    // spree" wording.
                    if (player is not null)
                    {
                        actual = string.Format(KillingSpreeEndedFormat, GetColorHex(player), player.Name,
                            GetColorHex(instigator), instigator.Name);
                    }
                    else
                    {
                        actual = string.Format(KillingSpreeSuicideFormat, GetColorHex(instigator), instigator!.Name);
                    }

                    break;
                case GlobalNotificationType.BombPickedUp:
                    actual = string.Format(BombPickedUpFormat, GetColorHex(player), player!.Name);
                    break;
                case GlobalNotificationType.BombDropped:
                    actual = string.Format(BombDroppedFormat, GetColorHex(player), player!.Name);
                    break;
                case GlobalNotificationType.BombScored:
                    actual = string.Format(BombScoredFormat, GetColorHex(player), player!.Name);
                    break;
                case GlobalNotificationType.BombReset:
                    actual = BombResetFormat;
                    break;
                case GlobalNotificationType.Pickup:
                    // The display name comes from the visual data service and the colour from
                    // GetPickupColor, both keyed by the same pickup type.
                    var data1 = _visualDataService.GetPickup(data.PickupType);
                    var pickupHex = GetPickupColor(data.PickupType);
                    actual = string.Format(PickupActivatedFormat, GetColorHex(player), player.Name, pickupHex,
                        data1.Name);
                    break;
                // Bounty cases reuse the strings formatted in the constructor.
                case GlobalNotificationType.BountyAvailable:
                    actual = _bountyAvailableActual;
                    break;
                case GlobalNotificationType.BountyCompleted:
                    actual = _bountyCompletedActual;
                    break;
                case GlobalNotificationType.BountyExpired:
                    actual = _bountyExpiredActual;
                    break;
                case GlobalNotificationType.BountyLeft:
                    actual = _bountyLeftActual;
                    break;
            }

            // Types without a case, or spree counts without a name, leave actual empty, and no new
            // message is shown.
            if (!string.IsNullOrEmpty(actual))
            {
                // Stops any tween still running on the chosen element so the enter animation does
                // not compete with it.
                if (newText.IsAnimating())
                {
                    newText.StopTweens();
                }
                newText.Enter(actual, StartScale, EndScale, TweenTime, EasingTypes.CubicOut);
                // Only an element that actually received text becomes the one to exit next time.
                _previousText = newText;
            }
        }

        /// <summary>
        /// Stores the local pawn used by GetColorHex. A null pawn is stored as given and logged.
        /// </summary>
        private void OnLocalPlayerCreated(PawnFacade localPlayer)
        {
            _localPlayer = localPlayer;

            if (_localPlayer == null)
            {
                _logger.LogError("Local player not found!");
            }
        }

        private void OnGameKilledAward(AwardKillType killType, int score, int victimID)
        {
        }

        private void OnGameMedalAwarded(AwardMedalType medalType, int score)
        {
        }

        /// <summary>
        /// Queues a spree message with the streak count from the signal; a null player is ignored.
        /// </summary>
        private void OnSpreeStarted(BasePlayerController player, int killStreak)
        {
            if (player is not null)
            {
                AddEvent(new GlobalNotificationArgs(GlobalNotificationType.KillStreak, player, killStreak));
            }
        }

        /// <summary>
        /// Ignored when player is null; otherwise both players are passed on for the spree-ended
        /// message.
        /// </summary>
        private void OnSpreeEndedSignal(BasePlayerController player, BasePlayerController instigator)
        {
            if (player is not null)
            {
                AddEvent(new GlobalNotificationArgs(GlobalNotificationType.KillStreakEnded,
                    instigator, player));
            }
        }

        /// <summary>
        /// A kill announces the killer's streak only when the instigator is on a spree and the
        /// streak in KillInfo is at least 3. A name is still shown only at the exact counts
        /// GetSpreeText knows.
        /// </summary>
        private void OnPlayerKilledSignal(BasePlayerController player, BasePlayerController instigator,
            KillInfo info)
        {
            if (instigator is not null && instigator.IsOnKillSpree && info.InstigatorsKillStreak >= 3)
            {
                AddEvent(new GlobalNotificationArgs(GlobalNotificationType.KillStreak, instigator,
                    info.InstigatorsKillStreak));
            }
        }

        /// <summary>
        /// Only Double Damage and Invisibility pickups are announced; Health and Shields pickups
        /// queue nothing.
        /// </summary>
        private void OnPickedUp(PickupDespawnInfo info)
        {
            if (info._spawnItemType == SpawnItemType.DoubleDamage || info._spawnItemType == SpawnItemType.Invisibility)
            {
                AddEvent(new GlobalNotificationArgs(GlobalNotificationType.Pickup, info._basePlayerController,
                    info._spawnItemType));
            }
        }

        /// <summary>
        /// OnEventReady reads the player's Name for bomb pick-up, drop and score events, so these
        /// events expect a non-null player.
        /// </summary>
        private void OnBombPickedUp(BasePlayerController player)
        {
            AddEvent(new GlobalNotificationArgs(GlobalNotificationType.BombPickedUp, player));
        }

        private void OnBombDropped(BasePlayerController player)
        {
            AddEvent(new GlobalNotificationArgs(GlobalNotificationType.BombDropped, player));
        }

        private void OnBombScored(BasePlayerController player)
        {
            AddEvent(new GlobalNotificationArgs(GlobalNotificationType.BombScored, player));
        }

        /// <summary>
        /// A bomb reset carries no player, and its text is fixed.
        /// </summary>
        private void OnBombReset()
        {
            AddEvent(new GlobalNotificationArgs(GlobalNotificationType.BombReset));
        }

        /// <summary>
        /// Bounty handlers ignore their arguments; the message depends only on the event type.
        /// </summary>
        private void OnBountyAvailable(PawnFacade bountyTarget, int rarity, double expirationTime)
        {
            AddEvent(new GlobalNotificationArgs(GlobalNotificationType.BountyAvailable));
        }

        private void OnBountyCompleted(PawnFacade bountyTarget)
        {
            AddEvent(new GlobalNotificationArgs(GlobalNotificationType.BountyCompleted));
        }

        /// <summary>
        /// BountyExpired maps to the expired message; every other status is shown as escaped.
        /// </summary>
        private void OnBountyLost(BountyLostStatus bountyLostStatus)
        {
            AddEvent(new GlobalNotificationArgs(bountyLostStatus == BountyLostStatus.BountyExpired
                ? GlobalNotificationType.BountyExpired
                : GlobalNotificationType.BountyLeft));
        }
    }
}
