/*
 * Shows a fixed pool of kill-log entries, reusing them in rotation. When a pawn dies, the handler
 * colours the shooter and victim relative to the local player, moves the least recently used entry
 * to the top of the sibling order and fills it with the names and a weapon icon. Each entry runs
 * its own expiry timer and raises an event, and this view answers by hiding that entry. Initialize
 * must run after injection, because it subscribes to three signals and to every entry's expiry
 * event using the injected references; OnDestroy removes those subscriptions.
 */
using System.Collections.Generic;
using NorviRio.Core;
using Neon.Core.GameEngine;
using SBM;
using SBM.DependencyInjection;
using Source.Core.ZalbenexClientService;
using Source.Core.ResourceServices;
using Source.Core.Util;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Game.Data;
using Source.Game.Objects.Pawns.Client;
using Source.Game.UI.Menus.Settings;
using UnityEngine;
using BasePlayerController = NorviRio.Core.BasePlayerController;
using GameTeam = NorviRio.Core.GameTeam;

namespace Source.Game.UI.KillLog
{
    public sealed class KillLogView : SBMBehaviour, IKillLogView, IInitialize
    {
        /// <summary>
        /// Counts the logs shown so far. Taken modulo the entry count, it picks which entry to
        /// reuse and how far to rotate the sibling order.
        /// </summary>
        private int _entryCycle;
        private Color _playerColor;
        private Color _allyColor;
        private Color _enemyColor;
        private PawnKilledSignal _pawnKilledSignal;
        private IVisualDataService _visualDataService;
        private LocalPawnCreatedSignal _localPlayerCreatedSignal;
        /// <summary>
        /// Stays null until LocalPawnCreatedSignal fires. Until then GetPlayerColor falls back to
        /// colouring by team alone.
        /// </summary>
        private PawnFacade _localPlayer;
        private IDataService _dataService;
        private IResourceService _resourceService;
        private ShowImmersionModeSignal _showImmersionModeSignal;
        /// <summary>
        /// Set by the immersion-mode signal and read by Display, so the log stays hidden while this
        /// flag is true.
        /// </summary>
        private bool _immersionMode;

        // Serialized field references
        [SerializeField] private List<KillLogEntry> _entries;
        [SerializeField] private Sprite _deathIcon;
        [SerializeField] private CustomColors _customColours;

        /// <summary>
        /// Setter for the PawnKilledSignal
        /// </summary>
        [Inject]
        public PawnKilledSignal PawnKilledSignal { get => _pawnKilledSignal; set => _pawnKilledSignal = value; }
        
        /// <summary>
        /// Setter for the VisualDataService
        /// </summary>
        [Inject]
        public IVisualDataService VisualDataService { get => _visualDataService; set => _visualDataService = value; }

        /// <summary>
        /// Setter for the LocalPlayerCreatedSignal
        /// </summary>
        [Inject]
        public LocalPawnCreatedSignal LocalPlayerCreatedSignal { get => _localPlayerCreatedSignal; set => _localPlayerCreatedSignal = value; }

        /// <summary>
        /// Setter for the data service used to fetch weapon information
        /// </summary>
        [Inject]
        public IDataService dataService { get => _dataService; set => _dataService = value; }

        /// <summary>
        /// Setter for the resource service used to fetch resources
        /// </summary>
        [Inject] public IResourceService ResourceService { set => _resourceService = value; }

        /// <summary>
        /// Private and write-only, so only the injector can supply this signal.
        /// </summary>
        [Inject] private ShowImmersionModeSignal ShowImmersionModeSignal { set => _showImmersionModeSignal = value; }

        /// <inheritdoc cref="IInitialize.Initialize" />
        public void Initialize()
        {
            // The three name colours are copied once here. If the colour asset is missing they
            // keep Color's default of all zeros.
            if (_customColours != null)
            {
                _playerColor = _customColours.YellowName;
                _allyColor = _customColours.BlueNames;
                _enemyColor = _customColours.RedNames;
            }
            else
            {
                LogError("Custom colours not referenced!");
            }

            if (_entries != null)
            {
                for (int i = 0; i < _entries.Count; i++)
                {
                    if (_entries[i] != null)
                    {
                        // Clear the entry initially, it will require expiring
                        _entries[i].SetVisible(false);
                        // Each entry is hidden before it is subscribed, so nothing shows until the
                        // first kill. OnDestroy removes this handler again.
                        _entries[i].EntryExpire += OnEntryExpired;
                    }
                    else
                    {
                        LogError("canvas group reference not set! GameObject: {0}", name);
                    }
                }
            }
            else
            {
                LogError("No Entries List set! GameObject: {0}", name);
            }

            if (_pawnKilledSignal != null)
            {
                // Kills arrive through OnPawnKilledSignal from here on. OnDestroy unregisters the
                // handler.
                _pawnKilledSignal.Register(OnPawnKilledSignal);
            }
            else
            {
                LogError("Player killed signal not found!");
            }

            if (_visualDataService == null)
            {
                LogError("Visual data service not found!");
            }

            if (_localPlayerCreatedSignal != null)
            {
                _localPlayerCreatedSignal.Register(OnLocalPlayerCreated);
            }
            else
            {
                LogError("Local player created signal not found!");
            }

            if (_dataService == null)
            {
                LogError("Unable to find data service!");
            }
            
            if (_deathIcon == null)
            {
                LogError("death icon reference not found! GameObject: {0}", name);
            }

            if (_resourceService == null)
            {
                LogError("Resource Service is null");
            }

            if (_showImmersionModeSignal != null)
            {
                _showImmersionModeSignal.Register(OnImmersionMode);
            }
            else
            {
                LogError("Show immersion mode signal not injected!");
            }

            // Initialize
            _entryCycle = 0;
        }

        /// <inheritdoc />
        protected override void OnDestroy()
        {
            // The base teardown runs first, and then every subscription made in Initialize is
            // undone.
            base.OnDestroy();
            
            if (_pawnKilledSignal != null)
            {
                _pawnKilledSignal.UnRegister(OnPawnKilledSignal);
            }
            
            if (_entries != null && _entries.Count > 0)
            {
                for (int i = 0; i < _entries.Count; i++)
                {
                    // Unlike Initialize, this loop does not skip null list slots.
                    _entries[i].EntryExpire -= OnEntryExpired;
                }
            }

            if (_localPlayerCreatedSignal != null)
            {
                _localPlayerCreatedSignal.UnRegister(OnLocalPlayerCreated);
            }

            if (_showImmersionModeSignal != null)
            {
                _showImmersionModeSignal.UnRegister(OnImmersionMode);
            }

            // Dropping the references stops a destroyed view from holding on to services and
            // signals.
            _pawnKilledSignal = null;
            _visualDataService = null;
            _localPlayerCreatedSignal = null;
            _localPlayer = null;
            _dataService = null;
            _resourceService = null;
            _showImmersionModeSignal = null;
        }

        private void Display(bool show = true)
        {
            if (gameObject != null)
            {
                // Even a request to show the log leaves it hidden while immersion mode is on.
                gameObject.SetActive(show && !_immersionMode);
            }
        }

        private void DisplayLog(Weapon weaponInfo, string shooterName, Color shooterColor,
            string victimName, Color victimColor)
        {
            if (_entries != null && _entries.Count > 0)
            {
                // Re-order cycle of entries
                for (int i = 0; i < _entries.Count; i++)
                {
                    // ReferenceEquals tests for a real null reference and skips Unity's overloaded
                    // null check for destroyed objects.
                    if (!ReferenceEquals(_entries[i], null) && !ReferenceEquals(_entries[i].Transform, null))
                    {
                        // This rotates the sibling order. With 3 entries and _entryCycle = 1,
                        // entries 0, 1 and 2 get sibling indices 1, 2 and 0, so entry 2 comes
                        // first. Each later kill pushes the older entries down by one.
                        _entries[i].Transform.SetSiblingIndex((_entryCycle + i) % _entries.Count);
                    }
                }

                // Get the first index
                int index = _entries.Count - _entryCycle % _entries.Count;

                // If the index is the same as the list count, ZERO
                if (index == _entries.Count)
                {
                    // When _entryCycle % Count is 0, the formula gives Count, which is out of
                    // range, so it wraps to 0. Examples with 3 entries: cycle 0 gives 0, cycle 1
                    // gives 2, cycle 2 gives 1. Each of these is the entry that the rotation just
                    // moved to sibling index 0.
                    index = 0;
                }

                // The chosen entry is the least recently used one, so its older contents are
                // overwritten.
                KillLogEntry entry = _entries[index];

                if (!ReferenceEquals(entry, null))
                {
                    // Display the entry
                    entry.SetVisible(true);

                    // Set shooter details
                    entry.ChangeShooterName(shooterName, shooterColor);

                    // Set the victim details
                    entry.ChangeVictimName(victimName, victimColor);

                    // Records whether an icon request was made. If none was, the skull sprite is
                    // used instead.
                    bool hasAsset = false;

                    // Weapons take one of three routes: those with a weapon type use their outline
                    // from the visual data service, ID 1001 loads its outline by name through the
                    // resource service, and WeaponTypeID 0 uses the outline of the linked perk.
                    if (weaponInfo != null)
                    {
                        // If the weapon has a weapon type ID
                        if (weaponInfo.WeaponType != null)
                        {
                            WeaponVisualData weapon = _visualDataService.GetWeapon(weaponInfo.ID);
                            if (weapon != null)
                            {
                                if (!string.IsNullOrEmpty(weapon.Outline))
                                {
                                    hasAsset = true;
                                    // The icon is applied through the callback, so until it runs
                                    // the entry keeps whatever sprite it showed before.
                                    _visualDataService.GetWeaponAsset<Sprite>(weaponInfo.ID, AssetType.Outline, entry.ChangeWeaponIcon);
                                }
                                else
                                {
                                    _logger.LogWarning("Missing outline image for WeaponID: {0}", weaponInfo.ID);
                                }
                            }
                            else
                            {
                                _logger.LogError("Missing visuals for WeaponID: {0}", weaponInfo.ID);
                            }
                        }
                        else if (weaponInfo.ID == 1001)
                        {
                            WeaponVisualData weapon = _visualDataService.GetWeapon(weaponInfo.ID);
                            
                            if (weapon != null)
                            {
                                hasAsset = true;
                                // Here the outline is read from the "data" bundle through the
                                // resource service rather than through the visual data service.
                                _resourceService.GetAsset<Sprite>("data", weapon.Outline, entry.ChangeWeaponIcon);
                                Debug.LogFormat("Loading outline asset for {0}", weapon.name);
                            }
                            else
                            {
                                _logger.LogError("Missing visuals for WeaponID: {0}", weaponInfo.ID);
                            }
                        }
                        else if (weaponInfo.WeaponTypeID == 0)
                        {
                            // Fetch the weapon from our visual database
                            hasAsset = true;
                            // hasAsset is set before this lookup, so when perk data is missing the
                            // entry keeps its previous icon rather than the skull.
                            WeaponVisualData weapon = _visualDataService.GetWeapon(weaponInfo.ID);
                            if (weapon != null && weapon.PerkVisualData != null)
                            {
                                int perkId = weapon.PerkVisualData.ID;
                                _visualDataService.GetPerkAsset<Sprite>(perkId, AssetType.Outline, entry.ChangeWeaponIcon);
                            }
                            else
                            {
                                _logger.LogError("Missing perk visual ID for WeaponID: {0}", weaponInfo.ID);
                            }
                        }
                        else
                        {
                            _logger.LogError("Missing visuals for WeaponID: {0} Weapon Type ID {1}", weaponInfo.ID,
                                weaponInfo.WeaponTypeID);
                        }
                    }

                    // The skull covers a null weapon, missing visual data, an empty outline and
                    // any type that no branch above matches.
                    if (!hasAsset)
                    {
                        // Use the skull
                        entry.ChangeWeaponIcon(_deathIcon);
                    }
                }

                // Increment our cycle
                _entryCycle++;
            }
        }

        /// <summary>
        /// Returns the local player colour for the local player, the ally colour for teammates and
        /// the enemy colour otherwise. A null player gets the Invalid colour.
        /// </summary>
        private Color GetPlayerColor(BasePlayerController player)
        {
            Color color = _customColours.Invalid;

            if (player != null && _localPlayer != null)
            {
                if (player.PlayerID == _localPlayer.PlayerID)
                {
                    // Our local player
                    color = _playerColor;
                }
                else
                {
                    // Player on our team
                    color = player.CompareTeam(_localPlayer.Team) ? _allyColor : _enemyColor;
                }
            }
            else if (player != null)
            {
                // Before the local pawn is known, Team1 is treated as allied. For example, a Team2
                // victim is shown in the enemy colour.
                color = player.Team == GameTeam.Team1 ? _allyColor : _enemyColor;
            }

            return color;
        }

        /// <summary>
        /// Both the killer and the victim may be null. A null player gets an empty name and the
        /// Invalid colour, and the entry is still shown.
        /// </summary>
        private void OnPawnKilledSignal(BasePlayerController victim, BasePlayerController instigator, KillInfo info)
        {
            // Get the player's colour
            Color shooterColor = GetPlayerColor(instigator);
            Color victimColor = GetPlayerColor(victim);

            // Get Names
            string victimName = victim != null ? victim.Name : string.Empty;
            string shooterName = instigator != null ? instigator.Name : string.Empty;

            // Display to kill feed
            DisplayLog(info.Weapon, shooterName, shooterColor, victimName, victimColor);
        }

        /// <summary>
        /// Hiding also clears the entry's expiry time, so it will not fire again until it is reused
        /// and shown.
        /// </summary>
        private void OnEntryExpired(KillLogEntry entry)
        {
            if (!ReferenceEquals(entry, null))
            {
                entry.SetVisible(false);
            }
        }

        /// <summary>
        /// A null pawn is still stored, so the colouring falls back to team-only rules.
        /// </summary>
        private void OnLocalPlayerCreated(PawnFacade localPlayer)
        {
            _localPlayer = localPlayer;

            if (_localPlayer == null)
            {
                LogError("Invalid local player found!");
            }
        }

        /// <summary>
        /// Display(true) re-checks the active state each time: turning immersion mode off shows the
        /// log again, and turning it on hides it.
        /// </summary>
        private void OnImmersionMode(bool show)
        {
            _immersionMode = show;
            Display(true);
        }
    }
}
