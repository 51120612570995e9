/*
 * Shows a shield sprite attached to a player and fades it in proportion to the remaining shield
 * amount, measured against the maximum in the injected RoomConfig.
 */
using SBM;
using SBM.DependencyInjection;
using Source.Core.WebServices.Data;
using UnityEngine;

namespace Source.Game.VisualEffects.Player
{
    public sealed class ShieldEffect : SBMBehaviour
    {
        private RoomConfig _roomConfig;

        [Inject]
        public RoomConfig RoomConfig { get { return _roomConfig; } set { _roomConfig = value; } }

        #region Event Fields

        [SerializeField]
        private SpriteRenderer _spriteRenderer;

        #endregion Event Fields

        public void Initialize()
        {
            if (Equals(objA: _roomConfig, objB: null))
            {
                LogError(message: "Room config not injected!");
            }
        }

        public void Dispose()
        {
            // Without a config, ChangeAlpha does nothing until a new one is injected.
            _roomConfig = null;
        }

        public void Display(bool show)
        {
            if (_spriteRenderer != null)
            {
                _spriteRenderer.enabled = show;
            }
        }

        public void ChangeAlpha(int currentAmount)
        {
            if (_spriteRenderer != null &&
                Equals(objA: _roomConfig, objB: null).Equals(obj: false))
            {
                Color color = _spriteRenderer.color;

                // The cast forces floating-point division: 50 out of a ShieldMax of 100 gives
                // alpha 0.5, and 100 gives full opacity.
                color.a = (float)currentAmount / _roomConfig.ShieldMax;

                _spriteRenderer.color = color;
            }
        }

        public void Parent(Transform transform)
        {
            if (_transform != null)
            {
                // Places the shield at the new parent's origin, so it follows that object from
                // then on.
                _transform.SetParent(p: transform);
                
                _transform.localPosition = Vector3.zero;
            }
        }
    }
}
