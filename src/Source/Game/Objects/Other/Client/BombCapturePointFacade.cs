/*
 * Client-side view of a bomb capture point entity. Each late frame it moves the GameObject to the
 * entity's 2D position, and it recolours the renderer when a snapshot brings a new team. SetEntity
 * must run before OnEntitySpawned, because spawning reads the entity's position without a null
 * check. Dispose unregisters the facade from the neon service only while an entity is still bound.
 * OnEntityDespawned clears the entity and destroys the GameObject.
 */
using System;
using Neon.Core.Entities;
using Neon.Core.IO;
using NeonUnityClient;
using SBM;
using SBM.DependencyInjection;
using UnityEngine;
using NorviRio.Core;
using NorviRio.Data;
using Source.Core.ZalbenexClientService;
using Source.Core.NeonService;
using Source.Core.Util;

namespace Source.Game.Objects.Other.Client
{
    public class BombCapturePointFacade : SBMBehaviour, IEntityFacade, IInitialize, IDisposable
    {
        private Vector3 _position;
        private BombCapturePointEntity _entity;

        private INeonService _neonService;
        private IZalbenexClientService _zalbenexClientService;
        private CustomColors _customColors;

        [SerializeField]
        private Renderer _renderer;

        [Inject]
        public INeonService NeonService { set => _neonService = value; }
        [Inject]
        public IZalbenexClientService ZalbenexClientService { set => _zalbenexClientService = value; }
        [Inject]
        public CustomColors CustomColors { set => _customColors = value; }

 
        public void Initialize()
        {
        }

        public void LateUpdate()
        {
            if (_entity != null && _transform != null)
            {
                // Only x and y are copied from the entity, so z keeps its value in the reused
                // field: zero unless something else writes it.
                _position.x = _entity.Position.X;
                _position.y = _entity.Position.Y;
                _transform.position = _position;
            }
        }

        public void Dispose()
        {
            if (_entity != null)
                _neonService.UnregisterFacade(_entity);

            _entity = null;
        }

        public void SetEntity(INetworkedEntity entity)
        {
            // The as-cast yields null for any other entity type, which leaves LateUpdate doing
            // nothing.
            _entity = entity as BombCapturePointEntity;
        }

        public void OnEntitySpawned()
        {
            _position.x = _entity.Position.X;
            _position.y = _entity.Position.Y;
            _transform.position = _position;
        }

        public void OnEntityDespawned()
        {
            _entity = null;

            Destroy(gameObject);
        }

        public void OnPreSnapshotReceived(ISerializable prevState, ISerializable newState)
        {
            var state = prevState as BombCapturePointNetState;
            var newNetState = newState as BombCapturePointNetState;

            // A null previous state means this is the first snapshot, so the colour is always
            // applied then; after that it only changes when the team differs. The new state is
            // read without a null check.
            if (prevState == null ||
                (state.Team != newNetState.Team))
            {
                UpdateColor((GameTeam)newNetState.Team);
            }
        }

        public void OnSnapshotReceived()
        {
        }

        public bool SupportsEntityType(Type entityType)
        {
            return entityType == typeof(BombCapturePointEntity);
        }

        private void UpdateColor(GameTeam team)
        {
            _logger.Log("Changing team to " + team);

            if (_renderer != null)
            {
                // Dark grey stays only when no local player is known. Otherwise a team equal to
                // the local player's gets ScoreboardTeam1, and any other team value gets
                // ScoreboardTeam2.
                Color c = _customColors.DarkGrey;
                if (_zalbenexClientService != null && _zalbenexClientService.LocalPlayer != null)
                {
                    if (team == _zalbenexClientService.LocalPlayer.Team)
                    {
                        c = _customColors.ScoreboardTeam1;
                        _logger.Log("Changing to local team");
                    }
                    else
                    {
                        c = _customColors.ScoreboardTeam2;
                        _logger.Log("Changing to remote team");
                    }
                }
                _renderer.material.color = c;
            }
        }
    }
}
