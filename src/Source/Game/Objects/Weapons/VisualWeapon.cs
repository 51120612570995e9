/*
 * Scene component that shows or hides a weapon model and drives its muzzle light, projectile
 * trail, tint, material, XP animation and charge particles. Awake takes the renderer from the
 * weapon asset and the animator from this object. It then turns the power-up effect off and
 * creates the property block that SetTint reuses. Power-up and rapid-fire flags are stored apart
 * from visibility, so each effect object is active only while the weapon is shown and its flag is
 * on, whichever of Show or the setter runs last.
 */
using SBM;
using Source.Game.Graphics;
using Source.Game.Settings;
using Source.Game.Signals;
using Source.Game.Weapons.Trails;
using UnityEngine;


namespace Source.Game.Objects.Weapons
{
    public sealed class VisualWeapon : SBMBehaviour
    {
        /// <summary>
        /// Animator trigger fired by PlayXPEffect.
        /// </summary>
        private const string XPFlashParam = "XPFlash";
        
        private Renderer _renderer;
        private Animator _animator;

        private bool _isPowerUpEnabled;
        private bool _isRapidFireEnabled;
        /// <summary>
        /// Visibility last set by Show; it gates the power-up, rapid-fire and XP effects.
        /// </summary>
        private bool _shown;

        /// <summary>
        /// Reused by every SetTint call, so no new block is allocated per tint.
        /// </summary>
        private MaterialPropertyBlock _materialPropertyBlock;

        [SerializeField]
        private GameObject _weaponAsset;
        [SerializeField]
        private Transform _barrelTip;
        [SerializeField]
        private Transform _breach;
        [SerializeField]
        private BaseProjectileTrail _projectileTrail;
        [SerializeField]
        private AnimatedPointLight _light;
        [SerializeField]
        private GameObject _powerUpEffect;
        [SerializeField]
        private GameObject _rapidFireEffect;

        [SerializeField]
        private ParticleSystem[] _chargeEffects;

        public Transform BarrelTip => _barrelTip;
        public Transform Breach => _breach;

        protected override void Awake()
        {
            base.Awake();

            if (_weaponAsset == null)
            {
                LogError("Weapon asset reference not found! GameObject: {0}", name);
            }

            // The renderer comes from the weapon asset rather than this object, so tint and
            // material changes apply to the weapon model.
            if (_weaponAsset != null)
            {
                _renderer = _weaponAsset.GetComponent<Renderer>();
            }

            if (_animator == null)
            {
                _animator = GetComponent<Animator>();
            }

            // Runs while _shown is still false, so the power-up effect object starts switched off.
            SetPowerUpEffect(false);

            _materialPropertyBlock = new MaterialPropertyBlock();
        }

        public void Show(bool show = true)
        {
            _shown = show;

            if (_weaponAsset != null)
            {
                _weaponAsset.SetActive(show);
            }

            if (_barrelTip != null)
            {
                _barrelTip.gameObject.SetActive(show);
            }

            // The light is only hidden here; showing the weapon does not turn it back on, only
            // DisplayMuzzleFlash does.
            if (!show && _light != null)
            {
                _light.HideLight();
            }
            
            if (_powerUpEffect != null)
            {
                _powerUpEffect.SetActive(show && _isPowerUpEnabled);
            }
            
            if (_rapidFireEffect != null)
            {
                _rapidFireEffect.SetActive(show && _isRapidFireEnabled);
            }
        }

        public void DisplayMuzzleFlash()
        {
            if (_light != null)
            {
                _light.Enable = true;
                _light.ShowLight(true);
            }
        }

        public void UpdateTrailEffect(bool isFiring)
        {
            if (_projectileTrail != null)
            {
                _projectileTrail.SetTrailState(isFiring);
            }
        }

        public void SetTint(Color color)
        {
            if (_renderer != null)
            {
                // Reads the renderer's current block first so other overrides already on it are
                // kept, then sets only _Color without touching the shared material.
                _renderer.GetPropertyBlock(_materialPropertyBlock);
                _materialPropertyBlock.SetColor("_Color", color);
                _renderer.SetPropertyBlock(_materialPropertyBlock);
            }
        }

        public void SetPowerUpEffect(bool enabled)
        {
            _isPowerUpEnabled = enabled;
            
            if (_powerUpEffect != null)
            {
                _powerUpEffect.SetActive(_shown && enabled);
            }
        }

        public void SetRapidFireEffect(bool enabled)
        {
            _isRapidFireEnabled = enabled;

            if (_rapidFireEffect != null)
            {
                _rapidFireEffect.SetActive(_shown && enabled);
            }
        }

        public void SetMaterial(Material material)
        {
            if (_renderer != null)
            {
                // In Unity, assigning Renderer.material gives this renderer its own material
                // instance, unlike the property block used by SetTint.
                _renderer.material = material;
            }
        }

        public void PlayXPEffect()
        {
            // Skipped while the weapon is hidden, so the flash animation does not play on an
            // invisible model.
            if (_animator != null && _shown)
            {
                _animator.SetTrigger(XPFlashParam);
            }
        }

        public void PlayChargeEffect()
        {
            for(int i = 0; i < _chargeEffects.Length; i++)
                _chargeEffects[i].Play();
        }
    }
}
