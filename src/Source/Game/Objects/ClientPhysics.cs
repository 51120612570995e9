/*
 * Wraps the injected client service to give gameplay code the map center, hitscans and
 * static-geometry raycasts, converting between Unity vectors and Vector2D. It also keeps the
 * static FrameRate and TimePerFrame in step with the frame-rate signal. The constructor subscribes
 * to that signal, OnFrameRateChangedSignal rewrites both statics, and Dispose unsubscribes and
 * drops both references. Because the values are static, every instance and every reader shares
 * them.
 */
using SBM.Logging;
using System;
using NorviRio.Core;
using NorviRio.Data;
using Source.Core.ZalbenexClientService;
using Neon.Core.IO;
using Source.Core.GenericSignals;

namespace Source.Game.Objects
{
    public sealed class ClientPhysics : IDisposable
    {
        /// <summary>
        /// Ray length Raycast uses when the caller gives no distance.
        /// </summary>
        private const float MaxRaycastLength = 10000f;

        public const int PhysicsFrameRate = 20;
        /// <summary>
        /// Static and mutable, so any instance receiving the signal changes it for all readers. It
        /// starts at 60, with TimePerFrame at 1/60.
        /// </summary>
        public static int FrameRate = 60;
        public static float TimePerFrame = 1f / FrameRate;

        private IZalbenexClientService _clientService;
        private FrameRateChangedSignal _frameRateChangedSignal;

        /// <summary>
        /// A missing service or signal is only logged, so construction never fails. Without the
        /// signal, the statics keep their defaults.
        /// </summary>
        public ClientPhysics(ISBMLog logger, IZalbenexClientService clientService, FrameRateChangedSignal frameRateChangedSignal)
        {
            _clientService = clientService;
            _frameRateChangedSignal = frameRateChangedSignal;

            if (_clientService == null)
            {
                logger.LogError("_clientService was not injected");
            }

            if (_frameRateChangedSignal != null)
            {
                _frameRateChangedSignal.Event += OnFrameRateChangedSignal;
            }
            else
            {
                logger.LogError("{0} was not injected!", nameof(_frameRateChangedSignal));
            }
        }

        /// <summary>
        /// Unsubscribes before clearing the fields. After this the raycast methods return false,
        /// and GetMapCenter and CheckHitScan can no longer be used.
        /// </summary>
        public void Dispose()
        {
            if (_frameRateChangedSignal != null)
            {
                _frameRateChangedSignal.Event -= OnFrameRateChangedSignal;
            }

            _frameRateChangedSignal = null;
            _clientService = null;
        }

        /// <summary>
        /// Reads the service without the null check the raycast methods use, so it needs an
        /// injected service and must run before Dispose.
        /// </summary>
        public UnityEngine.Vector2 GetMapCenter()
        {
            var c = _clientService.MapBounds.Center;
            return new UnityEngine.Vector2(c.X, c.Y);
        }

        public bool CheckHitScan(Vector2D start, Vector2D end, float radius, bool ignoreInside, out RayHit2D hit, Predicate<ICollider> filter)
        {
            return _clientService.GameInstance.CheckHitscan(start, end, radius, ignoreInside, out hit, filter);
        }

        /// <summary>
        /// With no service it returns false and a default hit. Otherwise both ends go by ref to the
        /// arena, which can write to them.
        /// </summary>
        public bool RaycastStaticGeo(ref Vector2D rayStart, ref Vector2D rayEnd, int mask, out RayHit2D hit)
        {
            bool ret = false;
            hit = new RayHit2D();
            if (_clientService != null)
            {
                ret = _clientService.GameInstance.GameArena.Raycast(ref rayStart, ref rayEnd, mask, out hit);
            }
            return ret;
        }

        public bool RaycastStaticGeo(ref Vector2D rayStart, ref Vector2D rayEnd, int mask)
        {
            bool ret = false;
            if (_clientService != null)
            {
                ret = _clientService.GameInstance.GameArena.Raycast(ref rayStart, ref rayEnd, mask);
            }
            return ret;
        }

        /// <summary>
        /// Casts a ray against the static geometry from start along angle (degrees, Y up); end is where it hits,
        /// or where it ends when it hits nothing.
        /// </summary>
        public bool Raycast(UnityEngine.Vector2 start, float angle, out UnityEngine.Vector2 end, float distance = MaxRaycastLength)
        {
            // Angle is in degrees from +X. For example, angle 90 and distance 10 from (2,3) give
            // an unclipped end near (2,13), since cos is about 0 and sin is 1.
            float radians = angle * UnityEngine.Mathf.Deg2Rad;
            var rayStart = new Vector2D(start.x, start.y);
            var rayEnd = new Vector2D(start.x + UnityEngine.Mathf.Cos(radians) * distance, start.y + UnityEngine.Mathf.Sin(radians) * distance);
            // -1 has every bit set and is passed as the mask.
            bool ret = RaycastStaticGeo(ref rayStart, ref rayEnd, -1, out RayHit2D hit);
            // On a miss, end is rayEnd as it stands after the by-ref call.
            Vector2D point = ret ? hit.Point : rayEnd;
            end = new UnityEngine.Vector2(point.X, point.Y);
            return ret;
        }

        /// <summary>
        /// FrameRate truncates while TimePerFrame uses the exact value, so 59.94 gives FrameRate 59
        /// but TimePerFrame 1/59.94. A value of 0 makes TimePerFrame infinite through float
        /// division.
        /// </summary>
        private void OnFrameRateChangedSignal(float newFrameRate)
        {
            FrameRate = (int)newFrameRate;
            TimePerFrame = 1f / newFrameRate;
        }
    }
}
