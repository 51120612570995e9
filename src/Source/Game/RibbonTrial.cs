using System.Collections.Generic;
using SBM;
using UnityEngine;

namespace Source.Game
{
    /// <summary>
    /// A ribbon trail behind a moving object (a projectile, the player seeker): it keeps the positions the
    /// object passed through during the last <c>_lifetime</c> seconds, which the ribbon is drawn along.
    /// Clear forgets them, so a pooled object doesn't draw a streak from where it was before.
    /// </summary>
    public class RibbonTrial : SBMBehaviour
    {
        private struct TrailPoint
        {
            public Vector3 Position;
            public float Time;
        }

        [SerializeField] private float _lifetime = 0.5f;
        [SerializeField] private float _minVertexDistance = 0.1f;

        private readonly List<TrailPoint> _points = new List<TrailPoint>();

        public void Clear()
        {
            _points.Clear();
        }

        private void LateUpdate()
        {
            float now = Time.time;

            while (_points.Count > 0 && now - _points[0].Time > _lifetime)
            {
                _points.RemoveAt(0);
            }

            Vector3 position = transform.position;
            if (_points.Count == 0 || (position - _points[_points.Count - 1].Position).sqrMagnitude >= _minVertexDistance * _minVertexDistance)
            {
                _points.Add(new TrailPoint { Position = position, Time = now });
            }
        }
    }
}
