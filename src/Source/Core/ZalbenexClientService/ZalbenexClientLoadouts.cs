/*
 * Keeps the latest loadout array for each player, keyed by integer player id, and tells listeners
 * when the local player's loadout changes. The constructor subscribes to four signals.
 * Loadout-changed updates store or replace entries. A join grant sets which id counts as local. A
 * despawned player controller drops its entry, and a disconnect wipes everything.
 * LocalPlayerLoadout and the LocalPlayerLoadoutChanged event both read through the shared
 * dictionary and _localPlayerID. Dispose removes the subscriptions and releases the references.
 */
using System;
using System.Collections.Generic;
using NorviRio.Core;
using Neon.Core.Client;
using Neon.Core.Entities;
using SBM.Logging;
using Source.Core.NeonService;

namespace Source.Core.ZalbenexClientService
{
    public sealed class ZalbenexClientLoadouts : IDisposable
    {
        #region delegates

        /// <summary>
        /// Callback for loadout changing
        /// </summary>
        public delegate void LoadoutChangedHandler(LoadoutInfo[] loadouts);

        #endregion

        #region variables

        // registered loadouts
        private Dictionary<int, LoadoutInfo[]> _loadouts;
        // logger
        private ISBMLog _logger;

        // loadout changed signal
        private LoadoutChangedSignal _loadChangedSignals;
        // join request signals
        private JoinRequestGrantedSignal _joinRequestGrantedSignal;

        // local player id
        private int _localPlayerID = -1;

        // entity despawned signals
        private EntityDespawnedSignal _entityDespawnedSignal;
        // dissconnected signals
        private DisconnectedSignal _disconnectedSignal;
        #endregion

        #region events

        /// <summary>
        /// Local player loadout changed
        /// </summary>
        public event LoadoutChangedHandler LocalPlayerLoadoutChanged;
        #endregion

        #region properties

        /// <summary>
        /// Local player loadout
        /// </summary>
        public LoadoutInfo[] LocalPlayerLoadout
        {
            get
            {
                LoadoutInfo[] loadouts = null;
                // Before any join grant _localPlayerID is -1, so this returns null unless some
                // loadout was stored under -1. It also returns null for a granted player whose
                // loadout has not arrived yet.
                _loadouts.TryGetValue(_localPlayerID, out loadouts);
                return loadouts;
            }
        }
        #endregion

        #region constructors
        /// <summary>
        /// Each signal is optional. A null one is logged and skipped, so its handler never runs.
        /// Recording starts here, so only updates raised after construction are held.
        /// </summary>
        public ZalbenexClientLoadouts(ISBMLog logger, LoadoutChangedSignal loadoutChangedSignal, JoinRequestGrantedSignal joinRequestGrantedSignal, EntityDespawnedSignal entityDespawnedSignal, DisconnectedSignal disconnectedSignal)
        {
            _logger = logger;
            _loadChangedSignals = loadoutChangedSignal;
            _loadouts = new Dictionary<int, LoadoutInfo[]>();

            // subscribe signal
            _joinRequestGrantedSignal = joinRequestGrantedSignal;
            // entity despawned signal
            _entityDespawnedSignal = entityDespawnedSignal;
            // dissconnected signal
            _disconnectedSignal = disconnectedSignal;

            if (_loadChangedSignals != null)
            {
                _loadChangedSignals.Event += OnLoadoutChanged;
            }
            else
            {
                _logger.LogError("Loadout changed signal not found!");
            }

            if (_joinRequestGrantedSignal != null)
            {
                _joinRequestGrantedSignal.Event += OnJoinRquest;
            }
            else
            {
                _logger.LogError("join request granted signal not fount!");
            }

            if (_entityDespawnedSignal != null)
            {
                _entityDespawnedSignal.Event += OnEntityDespawned;
            }
            else
            {
                _logger.LogError("Entity despawned signal not found!");
            }

            if(_disconnectedSignal != null)
            {
                _disconnectedSignal.Event += OnDisconnected;
            }
            else
            {
                _logger.LogError("Disconnected signal not found!");
            }
        }

        #endregion


        #region Dispose

        /// <summary>
        /// The dictionary is cleared and then set to null, so members that read _loadouts, such as
        /// LocalPlayerLoadout, need this call not to have happened yet.
        /// </summary>
        public void Dispose()
        {
            _loadouts.Clear();

            // unsubscribe
            if (_loadChangedSignals != null)
            {
                _loadChangedSignals.Event -= OnLoadoutChanged;
            }

            if(_joinRequestGrantedSignal != null)
            {
                _joinRequestGrantedSignal.Event -= OnJoinRquest;
            }

            if(_entityDespawnedSignal != null)
            {
                _entityDespawnedSignal.Event -= OnEntityDespawned;
            }

            if(_disconnectedSignal != null)
            {
                _disconnectedSignal.Event -= OnDisconnected;
            }

            _loadChangedSignals = null;
            _loadouts = null;
            _joinRequestGrantedSignal = null;
            _logger = null;
            _entityDespawnedSignal = null;
            _disconnectedSignal = null;
        }
        #endregion

        #region private

        /// <summary>
        /// On join request granted
        /// </summary>
        /// <param name="localPlayerID">local player id</param>
        private void OnJoinRquest(int localPlayerID)
        {
            // The id is set before invoking so that LocalPlayerLoadout looks up the new player. If
            // player 3 is granted before any loadout for 3 arrives, subscribers receive null and
            // get the real array later from OnLoadoutChanged.
            _localPlayerID = localPlayerID;
            LocalPlayerLoadoutChanged?.Invoke(LocalPlayerLoadout);
        }

        /// <summary>
        /// On loadout changed
        /// </summary>
        /// <param name="playerID">player id</param>
        /// <param name="loadouts">loadouts</param>
        private void OnLoadoutChanged(int playerID, LoadoutInfo[] loadouts)
        {
            // Indexer assignment adds or replaces, so a repeat update for the same player
            // overwrites the earlier array. Updates for other players are stored silently, and
            // only the local player's update raises the event.
            _loadouts[playerID] = loadouts;
            if (playerID == _localPlayerID)
            {
                LocalPlayerLoadoutChanged?.Invoke(loadouts);
            }
        }

        /// <summary>
        /// On dissconnected 
        /// </summary>
        /// <param name="status">status</param>
        /// <param name="message">message</param>
        private void OnDisconnected(ConnectionStatus status, string message)
        {
            // Resetting the id as well as clearing means LocalPlayerLoadout returns null until the
            // next join grant. No event is raised here, so listeners keep the last array they were
            // given.
            _loadouts.Clear();
            _localPlayerID = -1;
        }

        /// <summary>
        /// On entity despawned
        /// </summary>
        /// <param name="entity">entity</param>
        private void OnEntityDespawned(INetworkedEntity entity)
        {
            // Only player controllers are handled. Any other despawned entity casts to null and
            // leaves the dictionary unchanged.
            var playerEntity = entity as BasePlayerController;

            // PlayerID is cast to int to match the dictionary key. _localPlayerID is left
            // unchanged, so a later loadout update for the same id is stored again and still
            // raises the event.
            if (playerEntity != null && _loadouts.ContainsKey((int)playerEntity.PlayerID))
            {
                _loadouts.Remove((int)playerEntity.PlayerID);
            }
        }
        #endregion
    }
}
