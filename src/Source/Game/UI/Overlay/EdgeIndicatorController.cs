/*
 * Keeps pooled EdgeIndicators at the canvas edge for teammates, a bounty target and pickups whose
 * projected screen position lies outside the canvas rect. Spawn and despawn signals fill _players,
 * _pickups and _localPlayer. Each Tick walks those lists and projects positions through the
 * camera. It then either places an indicator taken from _indicatorMap, spawning one through the
 * factory if needed, or despawns it. Kill, damage and bounty signals change how an indicator looks
 * or which player counts as the bounty target. Initialize must run before any signal so the
 * callbacks are registered, and Dispose unregisters them and nulls every field.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using NorviRio.Core;
using Neon.Core.Entities;
using Neon.Core.GameEngine;
using SBM.DependencyInjection;
using SBM.Logging;
using SBM.Tickers;
using Source.Core.ZalbenexClientService;
using Source.Core.NeonService;
using Source.Core.ResourceServices;
using Source.Core.Util;
using Source.Game.Cameras;

namespace Source.Game.UI.Overlay
{
    public sealed class EdgeIndicatorController : IEdgeIndicatorController, IInitialize, IDisposable, ITickable
    {
        /* Dependencies */

        [Inject] private BountyAvailableSignal BountyAvailableSignal { get; set; }
        [Inject] private BountyCompletedSignal BountyCompletedSignal { get; set; }
        [Inject] private BountyLostSignal BountyLostSignal { get; set; }

        /* Constants */
        private const string DeviceIndicatorNamePrefix = "Indicator";

        /* Internal Fields */

        private Source.Core.ZalbenexClientService.IZalbenexClientService _client;
        private ISBMLog _logger;
        private SBMScreenRect _canvas;
        private ICameraController _cameraController;
        private ICoroutine _coroutineService;
        private IResourceService _resourceService;
        private CustomColors _customColors;
        private PawnKilledSignal _pawnKilledSignal;
        private PostFacadeSpawnedSignal _postEntitySpawnedSignal;
        private EntityDespawnedSignal _entityDespawnedSignal;
        private PlayerDamagedSignal _playerDamagedSignal;
        /// <summary>
        /// Inset from each canvas edge, so an indicator sits 1.5 units inside the rect rather than
        /// on its border.
        /// </summary>
        private float _indicatorOffset = 1.5f;

        /// <summary>
        /// Holds at most one indicator per entity; FindOrCreate adds entries and Remove despawns
        /// them one at a time back to the factory.
        /// </summary>
        private Dictionary<INetworkedEntity, EdgeIndicator> _indicatorMap; // maps an entity to a device indicator
        private List<PickupBase> _pickups;
        private List<CharacterEntity> _players;
        /// <summary>
        /// The locally owned character, kept out of _players so it never gets an indicator; it is
        /// null until that character spawns and again after it despawns, and player and pickup
        /// tracking are gated on it.
        /// </summary>
        private CharacterEntity _localPlayer;
        private EdgeIndicatorFactory _edgeIndicatorFactory;
        private Color _teamColor;
        private Color _pickupIndicatorColor;
        private Vector2 _playerIndicatorScale;
        /// <summary>
        /// Scratch vector reused first for a world position and then for the placed edge position;
        /// its value is only meaningful right after it is written.
        /// </summary>
        private Vector2 _cachedVector;
        private Sprite _deathSprite;
        private Sprite _pointerSprite;
        private Sprite _shieldSprite;
        private Sprite _healthSprite;
        private Sprite _doubleDamageSprite;
        private Sprite _invisibilitySprite;
        private Sprite _bountySprite;
        private bool _showTeammates;
        private bool _showDeath;
        private bool _showPickups;
        private bool _showBounty;
        /// <summary>
        /// PlayerID of the current bounty target; it is set when a bounty becomes available and set
        /// to -1 when the bounty ends.
        /// </summary>
        private int _bountyTargetID;

        /* Construction */

        public EdgeIndicatorController(
            ISBMLog logger,
            EdgeIndicatorFactory edgeIndicatorFactory,
            ICameraController cameraController,
            ICoroutine coroutineService,
            IResourceService resourceService,
            CustomColors customColors,
            PawnKilledSignal pawnKilledSignal,
            IZalbenexClientService client,
            SBMScreenRect sybevanScreenRect,
            Transform parent,
            RectTransform canvas,
            PostFacadeSpawnedSignal postEntitySpawnedSignal,
            EntityDespawnedSignal entityDespawnedSignal,
            PlayerDamagedSignal playerDamagedSignal,
            Sprite deathSprite,
            Sprite pointerSprite,
            Sprite shieldSprite,
            Sprite healthSprite,
            Sprite doubleDamageSprite,
            Sprite invisibilitySprite,
            Sprite bountySprite,
            bool showTeammates,
            bool showDeath,
            bool showPickups,
            bool showBounty)
        {
            _logger = logger;
            _edgeIndicatorFactory = edgeIndicatorFactory;
            _cameraController = cameraController;
            _coroutineService = coroutineService;
            _resourceService = resourceService;
            _client = client;
            _customColors = customColors;
            _pawnKilledSignal = pawnKilledSignal;
            _postEntitySpawnedSignal = postEntitySpawnedSignal;
            _entityDespawnedSignal = entityDespawnedSignal;
            _playerDamagedSignal = playerDamagedSignal;
            _deathSprite = deathSprite;
            _pointerSprite = pointerSprite;
            _shieldSprite = shieldSprite;
            _healthSprite = healthSprite;
            _doubleDamageSprite = doubleDamageSprite;
            _invisibilitySprite = invisibilitySprite;
            _canvas = sybevanScreenRect;
            _bountySprite = bountySprite;
            _showDeath = showDeath;
            _showPickups = showPickups;
            _showBounty = showBounty;
            _showTeammates = showTeammates;
            _indicatorMap = new Dictionary<INetworkedEntity, EdgeIndicator>();
            _players = new List<CharacterEntity>();
            _pickups = new List<PickupBase>();
        }

        /* Initialization / CleanUp */

        public void Initialize()
        {
            // Missing dependencies are logged but never stop initialization, so later calls can
            // still meet null fields.
            if (_edgeIndicatorFactory == null)
            {
                _logger.LogError("edge indicator factory not injected!");
            }

            if (_cameraController == null)
            {
                _logger.LogError("_cameraController not injected!");
            }

            if (_coroutineService == null)
            {
                _logger.LogError("_coroutineService not injected!");
            }

            if (_resourceService == null)
            {
                _logger.LogError("Resource service not initialized!");
            }

            if (_client == null)
            {
                _logger.LogError("_client not injected!");
            }

            if (_canvas == null)
            {
                _logger.LogError("_canvas not injected!");
            }

            if (_client == null)
            {
                _logger.LogError("_client not injected!");
            }

            // Team and pickup colors are read once here and stay at their default values if
            // CustomColors is absent.
            if (_customColors != null)
            {
                _teamColor = _customColors.BlueNames;
                _pickupIndicatorColor = _customColors.Disabled;
            }
            else
            {
                _logger.LogError("_customColors not injected!");
            }

            if (_pawnKilledSignal != null)
            {
                _pawnKilledSignal.Register(OnPawnKilled);
            }
            else
            {
                _logger.LogError("_pawnKilledSignal not found!");
            }

            if (_postEntitySpawnedSignal != null)
            {
                _postEntitySpawnedSignal.Register(OnEntitySpawned);
            }
            else
            {
                _logger.LogError("_postEntitySpawnedSignal not found!");
            }

            if (_entityDespawnedSignal != null)
            {
                _entityDespawnedSignal.Register(OnEntityDespawned);
            }
            else
            {
                _logger.LogError("_entityDespawnedSignal not found!");
            }

            if (_playerDamagedSignal != null)
            {
                _playerDamagedSignal.Register(OnPlayerDamaged);
            }
            else
            {
                _logger.LogError("_playerDamagedSignal not found!");
            }

            if (BountyAvailableSignal != null)
            {
                BountyAvailableSignal.Event += OnBountyAvailable;
            }

            if (BountyCompletedSignal != null)
            {
                BountyCompletedSignal.Event += OnBountyCompleted;
            }

            if (BountyLostSignal != null)
            {
                BountyLostSignal.Event += OnBountyLost;
            }
        }

        public void Tick()
        {
            // Players are processed before pickups, and pickups are skipped entirely while
            // _showPickups is false.
            TrackPlayers();

            if (_showPickups)
            {
                TrackPickups();
            }
        }

        public void Dispose()
        {
            // clear everything
            if (_indicatorMap != null && _indicatorMap.Count > 0)
            {
                // The map is emptied without despawning each indicator individually, and the
                // factory is cleared afterward. Because the lists are nulled below, the null
                // guards in TrackPlayers and TrackPickups make a later Tick do nothing.
                _indicatorMap.Clear();
            }

            _players.Clear();
            _pickups.Clear();

            if (_edgeIndicatorFactory != null)
            {
                _edgeIndicatorFactory.Clear();
            }

            if (_pawnKilledSignal != null)
            {
                _pawnKilledSignal.UnRegister(OnPawnKilled);
            }

            if (_postEntitySpawnedSignal != null)
            {
                _postEntitySpawnedSignal.UnRegister(OnEntitySpawned);
            }

            if (_entityDespawnedSignal != null)
            {
                _entityDespawnedSignal.UnRegister(OnEntityDespawned);
            }

            if (_playerDamagedSignal != null)
            {
                _playerDamagedSignal.UnRegister(OnPlayerDamaged);
            }

            if (BountyAvailableSignal != null)
            {
                BountyAvailableSignal.Event -= OnBountyAvailable;
            }

            if (BountyCompletedSignal != null)
            {
                BountyCompletedSignal.Event -= OnBountyCompleted;
            }

            if (BountyLostSignal != null)
            {
                BountyLostSignal.Event -= OnBountyLost;
            }

            _indicatorMap = null;
            _players = null;
            _pickups = null;
            _edgeIndicatorFactory = null;
            _postEntitySpawnedSignal = null;
            _entityDespawnedSignal = null;
            _playerDamagedSignal = null;
            _logger = null;
            _edgeIndicatorFactory = null;
            _cameraController = null;
            _coroutineService = null;
            _resourceService = null;
            _canvas = null;
            _pointerSprite = null;
            _deathSprite = null;
            _shieldSprite = null;
            _healthSprite = null;
            _doubleDamageSprite = null;
            _invisibilitySprite = null;
            BountyAvailableSignal = null;
            BountyCompletedSignal = null;
            BountyLostSignal = null;
        }

        /* Methods */


        private void TrackPlayers()
        {
            if (_players != null && _players.Count > 0)
            {
                for (int i = 0; i < _players.Count; i++)
                {
                    var player = _players[i];
                    
                    // Each remote player takes exactly one branch per tick. The bounty branch
                    // applies when bounty display is on, the player's PlayerID equals
                    // _bountyTargetID and both that player and the local player are alive.
                    // Otherwise a teammate takes the team-colored branch, and anyone else has
                    // their indicator removed.
                    if (_showBounty && _localPlayer != null && player.Owner.PlayerID == _bountyTargetID 
                    && _localPlayer.IsAlive && player.IsAlive)
                    {
                        _cachedVector.x = player.Position.X;
                        _cachedVector.y = player.Position.Y;

                        var screenPosition = GetScreenPosition(_cachedVector);

                        // create our indicator
                        if (IsOnScreen(screenPosition))
                        {
                            // IsOnScreen returns true when the point is outside the canvas rect,
                            // so this branch runs for off-screen targets and a visible target
                            // falls to Remove.
                            var edgeIndicator = FindOrCreate(player);

                            edgeIndicator.SetRotatingImageColor(_customColors.GreenModStat);
                            edgeIndicator.SetRotatingImage(_pointerSprite);
                            edgeIndicator.ToggleFixedImage(true);
                            edgeIndicator.ToggleRotatingImage(true);
                            // SetFixedImage also restores the icon to opaque white, so the bounty
                            // icon is shown at full alpha.
                            edgeIndicator.SetFixedImage(_bountySprite);
                            UpdateIndicatorPosition(edgeIndicator, screenPosition);
                        }
                        else
                        {
                            Remove(player);
                        }
                    }
                    else if (_showTeammates && _localPlayer != null && _localPlayer.Owner != null && player.Owner != null
                        && (_localPlayer.Owner.Team & player.Owner.Team) != 0)
                    {
                        // Reached for teammates, with Team compared as a bit mask: sharing any bit
                        // counts, so teams 0b01 and 0b11 match while 0b01 and 0b10 do not.
                        _cachedVector.x = player.Position.X;
                        _cachedVector.y = player.Position.Y;

                        var screenPosition = GetScreenPosition(_cachedVector);

                        // create our indicator
                        if (IsOnScreen(screenPosition))
                        {
                            var edgeIndicator = FindOrCreate(player);
                            edgeIndicator.SetRotatingImageColor(_teamColor);
                            edgeIndicator.SetRotatingImage(_pointerSprite);
                            // A dead teammate shows only the icon; this branch never sets the icon
                            // sprite, so it keeps whatever DisplayDeathIndicatorRoutine set, along
                            // with any alpha from its fade.
                            edgeIndicator.ToggleRotatingImage(player.IsAlive);
                            edgeIndicator.ToggleFixedImage(!player.IsAlive);
                            UpdateIndicatorPosition(edgeIndicator, screenPosition);
                        }
                        else
                        {
                            Remove(player);
                        }
                    }
                    else
                    {
                        Remove(player);
                    }
                }
            }
        }

        private void TrackPickups()
        {
            if (_pickups != null && _pickups.Count > 0)
            {
                // Pickups are shown only while a local player exists; without one, every pickup
                // indicator is despawned on each tick.
                for (int i = 0; i < _pickups.Count; i++)
                {
                    var pickup = _pickups[i];
                    if (_localPlayer != null)
                    {
                        var edgeIndicator = FindOrCreate(pickup);
                        _cachedVector.x = pickup.Position.X;
                        _cachedVector.y = pickup.Position.Y;
                        var screenPosition = GetScreenPosition(_cachedVector);


                        // create our indicator
                        if (IsOnScreen(screenPosition))
                        {
                            edgeIndicator.SetRotatingImage(_pointerSprite);
                            edgeIndicator.SetRotatingImageColor(_pickupIndicatorColor);
                            edgeIndicator.ToggleRotatingImage(true);
                            edgeIndicator.ToggleFixedImage(true);

                            Sprite fixedSprite = null;

                            // The icon follows the concrete pickup type; an unlisted type logs an
                            // error and passes a null sprite to SetFixedImage.
                            if (pickup is ShieldPickup)
                            {
                                fixedSprite = _shieldSprite;
                            }
                            else if (pickup is HealthPickup)
                            {
                                fixedSprite = _healthSprite;
                            }
                            else if (pickup is PerkChargePickup)
                            {
                                fixedSprite = _healthSprite;
                            }
                            else if (pickup is InvisibilityPickup)
                            {
                                fixedSprite = _invisibilitySprite;
                            }
                            else if (pickup is DoubleDamagePickup)
                            {
                                fixedSprite = _doubleDamageSprite;
                            }
                            else
                            {
                                _logger.LogError($"Unsupoorted pickup type: {pickup.GetType()}");
                            }

                            edgeIndicator.SetFixedImage(fixedSprite);
                            UpdateIndicatorPosition(edgeIndicator, screenPosition);
                        }
                        else
                        {
                            Remove(pickup);
                        }
                    }
                    else
                    {
                        Remove(pickup);
                    }
                }
            }
        }

        private EdgeIndicator CreateEdgeIndicator()
        {
            // Returns null when no factory is set, for example after Dispose; FindOrCreate then
            // stores nothing.
            EdgeIndicator edgeIndicator = null;

            if (_edgeIndicatorFactory != null)
            {
                edgeIndicator = _edgeIndicatorFactory.Spawn();
            }

            return edgeIndicator;
        }

        private EdgeIndicator FindOrCreate(INetworkedEntity facade)
        {
            // Returns the mapped indicator, or spawns and maps a new one when none is stored or
            // the stored one compares equal to null; it returns null only when spawning yields
            // nothing.
            EdgeIndicator edgeIndicator = null;

            if (_indicatorMap != null && _indicatorMap.ContainsKey(facade))
            {
                edgeIndicator = _indicatorMap[facade];
            }

            if (edgeIndicator == null)
            {
                edgeIndicator = CreateEdgeIndicator();

                if (edgeIndicator != null)
                {
                    _indicatorMap[facade] = edgeIndicator;
                }
            }

            return edgeIndicator;
        }

        private void Remove(INetworkedEntity facade)
        {
            // Does nothing for an entity without an indicator; otherwise the entry is removed
            // before the despawn, so the map never points at an instance already handed back to
            // the factory.
            if (_indicatorMap.ContainsKey(facade))
            {
                var edgeIndicator = _indicatorMap[facade];
                _indicatorMap.Remove(facade);

                if (_edgeIndicatorFactory != null)
                {
                    _edgeIndicatorFactory.Despawn(edgeIndicator);
                }
            }
        }

        // Note: needs update for multiple FOVs / off center chase cameras
        private Vector2 GetScreenPosition(Vector2 currentTargetPosition)
        {
            // worldspace to screenspace coords
            return _canvas.GetScreenPosition(currentTargetPosition, _cameraController.Camera);
        }

        // Note: needs update for multiple FOVs / off center chase cameras
        private bool IsOnScreen(Vector2 screenPosition)
        {
            // With no camera controller this returns false, so callers remove the indicator
            // instead of placing it.
            if (_cameraController == null)
            {
                return false;
            }

            var offset = _canvas;
            
            // note: return true -> off screen
            return screenPosition.x > offset.xMax
            || screenPosition.x < offset.xMin
            || screenPosition.y > offset.yMax
            || screenPosition.y < offset.yMin;

        }

        // Note: needs update for multiple FOVs / off center chase cameras
        private void UpdateIndicatorPosition(EdgeIndicator instance, Vector2 screenPosition)
        {
            // Nothing is placed without a camera controller or an instance.
            if (_cameraController == null || ReferenceEquals(instance, null))
            {
                return;
            }

            var offset = _canvas;
            // The screen position is treated as an offset from the canvas origin, and the target's
            // direction is projected onto the rect inset by _indicatorOffset. Example with xMin
            // -10, xMax 10, yMin -5, yMax 5 and a target at (20, 5): tan is 0.25, x = 8.5 and y =
            // 2.125, which lies within ±3.5, so the result is (8.5, 2.125).
            var angle = MathUtility.Atan2(screenPosition.y, screenPosition.x);

            float xPosition = 0;
            float yPosition = 0;

            // A point with x exactly 0 is placed on the left side.
            if (screenPosition.x > 0)
            {
                xPosition = offset.xMax - _indicatorOffset;
                yPosition = xPosition * MathUtility.Tan(angle);
            }
            else
            {
                xPosition = offset.xMin + _indicatorOffset;
                yPosition = xPosition * MathUtility.Tan(angle);
            }

            // if y is greater than our edge then we're at the top or bottom
            // we can then reposition x position accordingly

            if (yPosition > offset.yMax - _indicatorOffset)
            {
                // For a target at (4, 20), tan is 5, so the first pass gives x = 8.5 and y = 42.5,
                // beyond 3.5; y is clamped to 3.5 and x becomes 3.5 / 5 = 0.7.
                yPosition = offset.yMax - _indicatorOffset;
                xPosition = yPosition / MathUtility.Tan(angle);
            }
            else if (yPosition < offset.yMin + _indicatorOffset)
            {
                yPosition = offset.yMin + _indicatorOffset;
                xPosition = yPosition / MathUtility.Tan(angle);
            }

            _cachedVector.x = xPosition;
            _cachedVector.y = yPosition;

            // The angle is passed on in radians; EdgeIndicator.UpdateIndicator converts it to
            // degrees for the pointer.
            instance.UpdateIndicator(_cachedVector, angle);
        }

        private void DisplayDeathIndicatorRoutine(CharacterEntity entity)
        {

            // Acts only on a character that already has an indicator; none is created here, so an
            // ally killed while inside the canvas rect gets no death marker.
            if (_indicatorMap.ContainsKey(entity))
            {
                var edgeIndicator = _indicatorMap[entity];

                // we can safely assume that this character is our ally
                if (edgeIndicator != null && _deathSprite != null)
                {
                    edgeIndicator.SetFixedImage(_deathSprite);
                    edgeIndicator.ToggleFixedImage(true);
                    edgeIndicator.ToggleRotatingImage(false);

                    // start our fade coroutine
                    edgeIndicator.FadeOut();
                }
            }
        }

        /* Signal Callbacks */
        private void OnPawnKilled(BasePlayerController victim, BasePlayerController instigator, KillInfo info)
        {
            // Ignored when death display is off or there is no victim, client or local player
            // facade; Team is then compared as a bit mask, as in TrackPlayers.
            if (!_showDeath || victim == null || _client == null || _client.LocalPlayerFacade == null)
            {
                return;
            }

            // only show indicator for teammates for killed players
            if ((victim.Team & _client.LocalPlayerFacade.Team) != 0)
            {
                var controlledEntity = victim.ControlledEntity;

                if (controlledEntity != null && controlledEntity is CharacterEntity)
                {
                    DisplayDeathIndicatorRoutine(controlledEntity as CharacterEntity);
                }
            }
        }

        private void OnEntitySpawned(INetworkedEntity entity)
        {
            // A locally owned character becomes _localPlayer instead of a tracked player; other
            // characters and pickups are appended to their lists, and other entity types are
            // ignored.
            if (entity is CharacterEntity)
            {
                var characterEntity = entity as CharacterEntity;

                if (characterEntity.IsOwner)
                {
                    _localPlayer = characterEntity;
                }
                else
                {
                    _players.Add(characterEntity);
                }
            }
            else if (entity is PickupBase)
            {
                var pickup = entity as PickupBase;
                _pickups.Add(pickup);
            }
        }

        private void OnEntityDespawned(INetworkedEntity entity)
        {
            // Drops the entity from its list or clears _localPlayer, then despawns any indicator
            // it had, whatever its type.
            if (entity is PickupBase)
            {
                var pickup = entity as PickupBase;
                _pickups.Remove(pickup);
            }
            else if (entity is CharacterEntity)
            {
                var characterEntity = entity as CharacterEntity;
                if (characterEntity.IsOwner)
                {
                    _localPlayer = null;
                }
                else
                {
                    _players.Remove(characterEntity);
                }
            }

            Remove(entity);
        }

        private void OnPlayerDamaged(BasePlayerController victim, BasePlayerController instigator, GameEntity hitEntity, int damage)
        {
            // Qualifies only a character other than the local player whose controller's Team
            // equals the local player's Team.
            var hit = _localPlayer != null && victim != null && victim.ControlledEntity != null && _localPlayer != victim.ControlledEntity && victim.Team == _localPlayer.Owner.Team;

            if (hit)
            {
                // An indicator is created if missing so the blink has something to show; the next
                // Tick removes it again if the ally lies inside the canvas rect.
                var edgeIndicator = FindOrCreate(victim.ControlledEntity);

                if (edgeIndicator != null)
                {
                    edgeIndicator.Blink();
                }
            }
        }

        private void OnBountyAvailable(Source.Game.Objects.Pawns.Client.PawnFacade targetPlayer, int rarity, double expirationTime)
        {
            // TrackPlayers matches each player's Owner.PlayerID against this value.
            _bountyTargetID = targetPlayer.PlayerID;
        }

        private void OnBountyCompleted(Source.Game.Objects.Pawns.Client.PawnFacade bountyTarget)
        {
            // -1 is written as the no-target value; on the next tick the former target falls to
            // the teammate branch or is removed.
            _bountyTargetID = -1;
        }

        private void OnBountyLost(BountyLostStatus bountyLostStatus)
        {
            _bountyTargetID = -1;
        }
    }
}
