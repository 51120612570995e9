/*
 * Puts this object's renderer into the shared glow-effect target list whenever it is enabled or
 * visible, and takes it out when it is disabled or invisible. Each callback checks membership
 * first, so the list holds at most one entry per instance however the callbacks interleave. The
 * serialized glow colour reaches the renderer only when ApplyPerRendererData is called.
 */
using UnityEngine;

namespace Source.Game.Graphics.PostProcessEffects
{
    public class EffectTarget : MonoBehaviour
    {
        /// <summary>
        /// Looked up once for all instances, so setting the colour uses an integer id rather than a
        /// string lookup.
        /// </summary>
        private static readonly int _colorPropertyId = Shader.PropertyToID("_GlowColor");
        private MaterialPropertyBlock _materialPropertyBlock;
        private Renderer _renderer;
        [SerializeField]
        private Color _glowColor;
        [SerializeField]
        private Material _emissiveMaterial;

        public Renderer EffectRenderer => _renderer;

        public Material EmissiveMaterial => _emissiveMaterial;

        public Color GlowColor { get => _glowColor; set => _glowColor = value; }

        /// <summary>
        /// ApplyPerRendererData relies on both fields assigned here, so it can only work after
        /// Start has run.
        /// </summary>
        private void Start()
        {
            _renderer = GetComponent<Renderer>();
            _materialPropertyBlock = new MaterialPropertyBlock();
        }

        private void OnEnable()
        {
            if (ComposeEffects._effectTargets != null && !ComposeEffects._effectTargets.Contains(this))
            {
                ComposeEffects._effectTargets.Add(this);
            }
        }

        private void OnDisable()
        {
            if (ComposeEffects._effectTargets != null && ComposeEffects._effectTargets.Contains(this))
            {
                ComposeEffects._effectTargets.Remove(this);
            }
        }

        private void OnBecameInvisible()
        {
            if (ComposeEffects._effectTargets != null && ComposeEffects._effectTargets.Contains(this))
            {
                ComposeEffects._effectTargets.Remove(this);
            }
        }

        private void OnBecameVisible()
        {
            if (ComposeEffects._effectTargets != null && !ComposeEffects._effectTargets.Contains(this))
            {
                ComposeEffects._effectTargets.Add(this);
            }
        }

        /// <summary>
        /// Any later ApplyPerRendererData call would hit the nulled block.
        /// </summary>
        private void OnDestroy()
        {
            _materialPropertyBlock = null;
        }

        /// <summary>
        /// Writes the colour through a property block, so this renderer gets its own glow colour
        /// while its shared material stays unchanged.
        /// </summary>
        public void ApplyPerRendererData()
        {
            _materialPropertyBlock.SetColor(_colorPropertyId, GlowColor);
            EffectRenderer.SetPropertyBlock(_materialPropertyBlock);
        }
    }
}
