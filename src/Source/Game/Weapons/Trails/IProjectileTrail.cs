/*
 * Trail contract and a parameterless TrailFadeComplete delegate: set position, rotation, scale and
 * start point, toggle state, attach to an anchor Transform, update, clear, reset, and Travel a
 * distance to a destination.
 */
using UnityEngine;

namespace Source.Game.Weapons.Trails
{
    public delegate void TrailFadeComplete();
    public interface IProjectileTrail
	{
        bool Cleared { get; }

        void UpdateTrail();

        void SetTrailPosition(Vector3 position);
        void SetTrailRotation(Vector3 rotation);
        void SetTrailScale(Vector3 scale);
		void SetStartPosition(Vector2 startPosition);
        void SetTrailState(bool enabled);

        void AttachTrailToProjectile(Transform anchor);

        void ClearTrail();
        void ResetTrail();
        void Travel(float distance, Transform destination, Vector2 destinationPoint);
	}
}
