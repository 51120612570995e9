/*
 * Menu-side weapon model that drives an Animator through two parameters, a WarpIn trigger and a
 * Show bool. It can also snap itself to a placement pose, copy its base material onto a wipe
 * renderer and switch its renderer's layer. The Show state is kept in a field so it can be pushed
 * to the Animator again whenever the object is enabled.
 */
using SBM;
using UnityEngine;

namespace Source.Game.UI.Menus
{
    [SelectionBase]
    public sealed class MenuAvatarWeapon : MenuModelView
    {
        private bool _show;

        [SerializeField] private Animator _animator;
        [SerializeField] private HRListPlacement _placement;
        [SerializeField] private Renderer _wipeRenderer;
        [SerializeField] private Transform _endEffector;
        [SerializeField] private bool _oneHandedWeaponStance;
        /// <summary>
        /// Parameter hashes are computed once and shared by every instance.
        /// </summary>
        private static readonly int WarpInHash = Animator.StringToHash("WarpIn");
        private static readonly int ShowHash = Animator.StringToHash("Show");

        public bool OneHandedWeaponStance => _oneHandedWeaponStance;
        public Transform EndEffector => _endEffector;

        public Animator Animator => _animator;
        
        /// <summary>
        /// Unity's Renderer.material gives this renderer its own material instance rather than the
        /// shared asset.
        /// </summary>
        public Material Material => _renderer.material;

        protected override void Awake()
        {
            base.Awake();

            if (_animator == null)
            {
                LogError("no animator reference set! GameObject: {0}", name);
            }
        }

        private void OnEnable()
        {
            // Pushes the stored Show flag again, so a value set earlier takes effect on enable.
            RefreshAnimator();
        }


        public void WarpIn()
        {
            if (_animator != null)
            {
                _animator.SetTrigger(WarpInHash);
            }
        }

        public void Show(bool show = true)
        {
            _show = show;
            RefreshAnimator();
            // Unlike ShowInPlace, this also snaps the local transform to the placement pose and
            // records its rotation as the origin.
            _transform.localPosition = _placement.Position;
            _transform.localRotation = _placement.Rotation;
            _transform.localScale = _placement.Scale;
            _originRotation = _placement.Rotation;
        }

        public void ShowInPlace(bool show = true)
        {
            _show = show;
            RefreshAnimator();
        }

        private void RefreshAnimator()
        {
            if (_animator != null)
            {
                _animator.SetBool(ShowHash, _show);
            }
        }

        public override void SetMaterial(Material iBLMaterial)
        {
            base.SetMaterial(iBLMaterial);

            // The wipe renderer takes the same material only when both it and the material are
            // present.
            if (_wipeRenderer != null && iBLMaterial != null)
            {
                _wipeRenderer.material = iBLMaterial;
            }
        }

        public void EnableMenuLayer(bool enable)
        {
            GameObject rootModel = _renderer.gameObject;

            // rootModel is the renderer's own GameObject, so only that object's layer changes, not
            // its children.
            if (enable)
            {
                rootModel.layer = LayerMask.NameToLayer("BackgroundUI");
            }
            else
            {
                int layer = LayerMask.NameToLayer("3DUI");
                _renderer.gameObject.layer = layer;
                rootModel.layer = layer;
            }

        }
    }
}
