/*
 * Shows a fuel level as the vertical scale of an offset object and passes the same fraction to an
 * animator. The whole gauge hides while fuel is full.
 */
using Source.Core.Util;
using NorviRio.Core;
using SBM;
using UnityEngine;

namespace Source.Game.UI.Gameplay.Player
{
    public sealed class FuelGauge : SBMBehaviour
    {
        private const float MaxFuel = 100.0f;
        private static int PercentageParam = Animator.StringToHash("Percentage");

        Transform                       _fuelTransform;
        
        [SerializeField] GameObject _fuelOffset;
        [SerializeField] Animator   _animator;

        protected override void Awake()
        {
            base.Awake();

            if (_fuelOffset != null)
            {
                _fuelTransform = _fuelOffset.transform;
            }
            else
            {
                LogError("Fuel image not set!");
            }
            
            if (_animator == null)
            {
                LogError("Animator not set!");
            }
        }

        public void SetFuel(float fuel)
        {
            // Fuel is measured out of 100. A value of 25 gives 0.25, so the gauge shows at quarter
            // height; 100 gives 1.0 and hides it.
            var fuelPercent = fuel / MaxFuel;
            
            gameObject.SetActive(fuelPercent < 1.0f);
            _fuelTransform.localScale = new Vector3(1.0f, fuelPercent, 1.0f);

            // The animator only updates while the gauge is active in the hierarchy, so full fuel
            // or an inactive parent skips it.
            if (gameObject.activeInHierarchy)
            {
                _animator.SetFloat(PercentageParam, fuelPercent);
            }
        }
    }
}
