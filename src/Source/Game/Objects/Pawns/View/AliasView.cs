/*
 * Recolors every pawn and robot facade in the client service according to the local player's team.
 * Initialize registers two signal callbacks, and Dispose unregisters them and clears every
 * injected reference. Injection must therefore happen before Initialize, and nothing should raise
 * the signals after Dispose. When the local pawn is created, a null pawn or a pawn with no team
 * counts as spectating and is colored from Team1's point of view. A granted spectate request takes
 * that same spectating path directly.
 */
using System;
using NorviRio.Core;
using SBM;
using SBM.DependencyInjection;
using Source.Core.ZalbenexClientService;
using Source.Core.WebServices;
using Source.Game.Objects.Pawns.Client;
using Source.Game.Objects.Robots.Client;
using TMPro;

namespace Source.Game.Objects.Pawns.View
{
    public sealed class AliasView : SBMBehaviour, IInitialize, IDisposable
    {
        #region Injections

        [Inject] LocalPawnCreatedSignal LocalPlayerCreated { set => _localPawnCreatedSignal = value; }
        [Inject] SpectateRequestGrantedSignal SpectateRequestGrantedSignal { set => _spectateRequestGrantedSignal = value; }
        [Inject] IZalbenexClientService ZalbenexClientService { set => _zalbenexClientService = value; }
        [Inject] IDataService DataService { set => _dataService = value; }

        #endregion

        #region Fields

        private LocalPawnCreatedSignal _localPawnCreatedSignal;
        private SpectateRequestGrantedSignal _spectateRequestGrantedSignal;
        private IZalbenexClientService _zalbenexClientService;
        private IDataService _dataService;

        #endregion

        #region Implementation of IInitialize

        public void Initialize()
        {
            // A missing signal only skips its registration; nothing is thrown.
            if (_localPawnCreatedSignal != null)
            {
                _localPawnCreatedSignal.Register(OnLocalPawnCreated);
            }

            if (_spectateRequestGrantedSignal != null)
            {
                _spectateRequestGrantedSignal.Register(OnSpectateGranted);
            }
            
            // A missing data service is logged, but Initialize still completes.
            if (_dataService == null)
            {
                LogError("Data Service Failed to be injected");
            }
        }

        #endregion

        #region Implementation of IDisposable

        public void Dispose()
        {
            if (_localPawnCreatedSignal != null)
            {
                _localPawnCreatedSignal.UnRegister(OnLocalPawnCreated);
            }

            if (_spectateRequestGrantedSignal != null)
            {
                _spectateRequestGrantedSignal.UnRegister(OnSpectateGranted);
            }

            // References are cleared after unregistering, so a callback that fires later would hit
            // a null client service.
            _zalbenexClientService = null;
            _localPawnCreatedSignal = null;
            _dataService = null;
            _spectateRequestGrantedSignal = null;
        }

        #endregion
        
        #region Private Methods

        // Set the Player Names to the Team colors
        private void UpdateTeamColors(GameTeam localPlayerTeam, bool isLocalPlayerSpectating)
        {
            // Each facade is colored from its own Team against localPlayerTeam. Pawns also receive
            // the spectating flag, but robots do not.
            var playerCount = _zalbenexClientService.PawnFacades.Count;
            for (int i = 0; i < playerCount; i++)
            {
                PawnFacade facade = _zalbenexClientService.PawnFacades[i];
                facade.SetTeamColor(facade.Team, localPlayerTeam, isLocalPlayerSpectating);
            }

            var robotCount = _zalbenexClientService.RobotFacades.Count;
            for (int i = 0; i < robotCount; i++)
            {
                NeonRobotFacade facade = _zalbenexClientService.RobotFacades[i];
                facade.SetTeamColor(facade.Team, localPlayerTeam);
            }
        }

        #endregion

        #region Callbacks

        private void OnLocalPawnCreated(PawnFacade localPlayer)
        {
            // Example: a null pawn gives isSpecSignal true and teamToUse Team1. A pawn on Team2
            // gives Team2 with spectating false. A pawn with GameTeam.None is treated like null.
            var isSpecSignal = localPlayer == null || localPlayer.Team == GameTeam.None;
            var teamToUse = isSpecSignal ? GameTeam.Team1 : localPlayer.Team;

            UpdateTeamColors(teamToUse, isSpecSignal);
        }

        private void OnSpectateGranted()
        {
            // Spectate Signal only gets send for Team 1
            UpdateTeamColors(GameTeam.Team1, true);
        }

        #endregion
    }
}
