/*
 * Keeps a ground shadow under its parent. UpdateShadow casts a ray straight down from the parent
 * against static geometry, eases the shadow's rotation toward the surface normal and its height
 * toward the hit point, and shrinks and fades it with distance. Raycasts are throttled by movement
 * and time, and the last hit is reused between them. Display and Parent force an immediate update
 * without easing, while Tick drives per-frame updates only when _updateOnTick is set.
 */
using System;

using NorviRio.Core;

using SBM;
using SBM.DependencyInjection;
using SBM.Tickers;

using Source.Game.Objects;

using UnityEngine;

namespace Source.Game.VisualEffects.Player
{
    public sealed class ActorShadow : SBMBehaviour, IInitialize, ITickable, IDisposable
    {
        /// <summary>
        /// Seconds between raycasts while the parent keeps moving.
        /// </summary>
        private const float RAYCAST_INTERVAL = 0.1f;
        private const float YPositionOffset = -0.733f;
        /// <summary>
        /// Ray length in units. It is also the distance at which scale and alpha reach 0.
        /// </summary>
        private const int MaxRayCastDistance = 6;
        
        private bool _showing;

        private ClientPhysics _physics;
        private Vector2 _normal;
        private Vector2 _normalRender;
        private Vector2 _positionRender;
        private RayHit2D _hit;
        /// <summary>
        /// Whether the latest raycast hit. It is kept between raycasts so easing continues toward
        /// the stored hit.
        /// </summary>
        private bool _hasHit;

        public Vector2 Normal => _normal;
        
        [SerializeField]
        private SpriteRenderer _renderer;

        [SerializeField]
        private Transform _spriteTransform;

        [SerializeField]
        private bool _updateOnTick;

        private Vector3 _previousPosition;
        private float _lastCheck;

        [Inject]
        public ClientPhysics ClientPhysics
        {
            get => _physics;
            set => _physics = value;
        }
        
        public void Initialize()
        {
            if(_renderer == null)
            {
                LogError("Sprite Renderer not hooked up in the inspector! GameObject: {0}", name);
            }

            if (_spriteTransform == null)
            {
                LogError("Sprite Transform not hooked up in the inspector! GameObject: {0}", name);
            }

            if (_renderer != null)
            {
                // Starts hidden to match _showing being false, so the first Display(true) enables
                // it and forces an update.
                _renderer.enabled = false;
            }
            
            if (_physics == null)
            {
                _logger.LogError($"{nameof(_physics)} failed to inject into the player view.");
            }
        }

        public void Tick()
        {
            if (_updateOnTick)
            {
                UpdateShadow(false);
            }
        }

        private void UpdateShadow(bool forceUpdate)
        {
            // Does nothing while hidden, and _hit and the eased values keep what they had.
            if (_renderer.enabled)
            {
                // Without forcing, a new raycast needs the parent to have moved more than about
                // 0.03 units (0.001 squared) and at least 0.1 s to have passed since the last one.
                if (forceUpdate || (_previousPosition - _transform.parent.position).sqrMagnitude > 0.001f)
                {
                    if (forceUpdate || (Time.time > _lastCheck + RAYCAST_INTERVAL))
                    {
                        _previousPosition = _transform.parent.position;
                        _lastCheck = Time.time;
                        
                        Vector2D start = new Vector2D(_transform.parent.position.x, _transform.parent.position.y);
                        Vector2D end = start + new Vector2D(0, -MaxRayCastDistance);

                        _hasHit = _physics.RaycastStaticGeo(ref start, ref end, -1, out _hit);
                    }
                }
                
                if (_hasHit)
                {
                    _normal.x = _hit.Normal.X;
                    _normal.y = _hit.Normal.Y;

                    if (forceUpdate)
                    {
                        _normalRender.x = _normal.x;
                        _normalRender.y = _normal.y;
                    }
                    else
                    {
                        // Eases 20% of the way toward the new normal on each call, so slope
                        // changes turn the shadow gradually.
                        _normalRender.x = NorviRio.Core.MathUtils.Lerp(_normalRender.x, _normal.x, 0.2f);
                        _normalRender.y = NorviRio.Core.MathUtils.Lerp(_normalRender.y, _normal.y, 0.2f);
                    }

                    _transform.rotation = Quaternion.FromToRotation(Vector3.up, _normalRender);
                    
                    // Flat ground (normal.y of 1) gives 1, and steeper surfaces give more.
                    float raycastOffset = 2 - _normal.y;

                    float xPos = _transform.parent.position.x;
                    // Keeps the shadow at least raycastOffset below the parent. With the parent at
                    // y 5, a flat hit at 4.5 and an offset of 1, the gap of 0.5 is under 1, so
                    // yPos is 4. A hit at 3 gives yPos 3.
                    float yPos = (_transform.parent.position.y - _hit.Point.Y < raycastOffset) ? _transform.parent.position.y - raycastOffset : _hit.Point.Y;

                    // Jumps of 2 units or more on either axis snap instead of easing. The x
                    // position itself always follows the parent directly.
                    float lerpT = NorviRio.Core.MathUtils.Abs(_positionRender.x - xPos) < 2.0f && NorviRio.Core.MathUtils.Abs(_positionRender.y - yPos) < 2.0f ? 0.2f : 1.0f;

                    _positionRender.x = xPos;
                    
                    if (forceUpdate)
                    {
                        _positionRender.y = yPos;
                    }
                    else
                    {
                        _positionRender.y = NorviRio.Core.MathUtils.Lerp(_positionRender.y, yPos, lerpT);
                    }
                    
                    _transform.position = new Vector3(_positionRender.x, _positionRender.y, _transform.parent.position.z);
                    
                    // Example on flat ground: a hit distance of 0 gives 2, 3 gives 1, and 6 gives
                    // 0. Alpha is set from the same number.
                    float scale = (2.0f * _normalRender.y) * (MaxRayCastDistance - _hit.Distance) / MaxRayCastDistance;
                    _transform.localScale = new Vector3(scale, scale, 1f);
                    _renderer.SetAlpha(scale);
                }
                else
                {
                    // With no ground in range, the shadow is made invisible but left where it was.
                    _renderer.SetAlpha(0f);
                }
            }
        }

        public void Dispose()
        {
            Display(false);
        }

        public void Display(bool show)
        {
            bool forceUpdate = false;
            // The renderer changes only on a real change of visibility. Turning it on forces an
            // update, so the shadow appears in place without easing in.
            if(show != _showing)
            {
                if(_renderer != null)
                {
                    _renderer.enabled = show;
                }

                _showing = show;
                forceUpdate = true;
            }

            if (show)
            {
                UpdateShadow(forceUpdate);
            }
        }

        public void Parent(Transform transform)
        {
            // Reparenting is skipped entirely unless the renderer has a sprite and the sprite
            // transform is assigned.
            if(_transform != null && _renderer != null && _renderer.sprite != null && _spriteTransform != null)
            {
                _transform.SetParent(transform);
                _transform.localPosition = Vector3.zero;
                // YPositionOffset is negative, so moving down by it places the shadow 0.733 units
                // above the new parent's origin.
                _transform.localPosition += Vector3.down * YPositionOffset;

                if (_showing)
                {
                    UpdateShadow(true);
                }
            }
        }
    }
}
