/*
 * Unity facade for a CharacterEntity. SupportsEntityType accepts only that type and SetEntity
 * stores the entity. Each LateUpdate copies the entity's X and Y onto the transform with Z set to
 * 0, and despawning destroys the GameObject.
 */
using System;
using NorviRio.Core;
using NeonUnityClient;
using Neon.Core.Entities;
using Neon.Core.IO;
using UnityEngine;

namespace Source.Test.Neon
{
    public class PlayerFacadeTest : MonoBehaviour, IEntityFacade
    {
        private CharacterEntity _entity;
        
        public void OnEntityDespawned()
        {
            Destroy(this.gameObject);
        }

        public void OnPreSnapshotReceived(ISerializable prevState, ISerializable newState)
        {
        }

        public void OnSnapshotReceived()
        {
        }

        public void SetEntity(INetworkedEntity entity)
        {
            // The as cast leaves _entity null for any other entity type, and LateUpdate then
            // leaves the transform unchanged.
            _entity = entity as CharacterEntity;
        }

        public void OnEntitySpawned()
        {
        }

        public bool SupportsEntityType(Type entityType)
        {
            return entityType == typeof(CharacterEntity);
        }

        public void LateUpdate()
        {
            if (_entity != null)
            {
                this.transform.position = new Vector3(_entity.Position.X, _entity.Position.Y, 0f);
            }
        }
    }
}
