/*
 * Base for pooled quad sprites that draw one region of a texture atlas on a four-vertex mesh and
 * shrink away when despawned. Awake sets up the vertex and UV buffers, the property block and the
 * mesh reference once. CreateCustomSprite then rewrites them for each use and calls the subclass
 * Initialize hook. DespawnRoutine, a protected coroutine, tweens the scale to zero between the
 * OnDespawnBegin and OnDespawnEnd hooks.
 */
using UnityEngine;
using System.Collections;
using SBM.DependencyInjection;
using Source.Core.Tweens;
using SBM.DependencyInjection.Factories;
using UnityEngine.Profiling;

namespace Source.Game.Objects
{
    public abstract class CustomSprite : MonoPoolable
    {
        /// <summary>
        /// Set by injection. While it is null, DespawnRoutine does nothing at all, hooks included.
        /// </summary>
        [Inject]
        public ITween<Vector2> ScaleTweener { get { return _scaleTweener; } set { _scaleTweener = value; } }

        private ITween<Vector2> _scaleTweener;
        protected float _extentX;
        protected float _extentY;
        private MaterialPropertyBlock _propertyBlock;
        private Vector3[] _vertices;
        private Vector2[] _uvs;
        private Mesh _mesh;

        [SerializeField] protected MeshRenderer _meshRenderer;
        [SerializeField] protected MeshFilter _meshFilter;

        private int _mainTextureID;

        protected abstract void Initialize();
        protected abstract void OnDespawnEnd();
        protected abstract void OnDespawnBegin();

        protected override void OnDestroy()
        {
            base.OnDestroy();

            _scaleTweener = null;
            _vertices = null;
            _uvs = null;
        }

        protected override void Awake()
        {
            base.Awake();

            // Buffers are created only when absent, then reused by every CreateCustomSprite call.
            if (object.ReferenceEquals(_vertices, null))
            {
                _vertices = new Vector3[4];
            }
            if (object.ReferenceEquals(_uvs, null))
            {
                _uvs = new Vector2[4];
            }
            if (object.ReferenceEquals(_propertyBlock, null))
            {
                _propertyBlock = new MaterialPropertyBlock();
            }

            _mainTextureID = Shader.PropertyToID("_MainTex");

            if (!object.ReferenceEquals(_meshFilter, null))
            {
                // The mesh is fetched once here, and each CreateCustomSprite writes into this same
                // mesh.
                _mesh = _meshFilter.mesh;
            }
        }

        public void CreateCustomSprite(float width, float height, float u, float v, float u2, float v2, Texture atlas)
        {
            // If any of these is missing the call does nothing, and Initialize is not called.
            if (!ReferenceEquals(_meshRenderer, null) &&
                !ReferenceEquals(_meshFilter, null) &&
                !ReferenceEquals(_vertices, null) &&
                !ReferenceEquals(_uvs, null))
            {
                _meshRenderer.enabled = true;
                // Half-size scaled by 0.015625 (1/64). For example, width 128 and height 64 give
                // extents 1 and 0.5, a quad from (-1,-0.5) to (1,0.5).
                _extentX = (width * 0.5f) * 0.015625f;
                _extentY = (height * 0.5f) * 0.015625f;

                // Corner order is bottom-left, top-right, bottom-right, top-left. Only positions
                // and UVs are written, so the mesh's existing triangles decide how the corners
                // join.
                _vertices[0].x = -_extentX;
                _vertices[0].y = -_extentY;
                _vertices[1].x = _extentX;
                _vertices[1].y = _extentY;
                _vertices[2].x = _extentX;
                _vertices[2].y = -_extentY;
                _vertices[3].x = -_extentX;
                _vertices[3].y = _extentY;

                // UVs follow the same corner order: (u,v) at bottom-left and (u2,v2) at top-right.
                _uvs[0].x = u;
                _uvs[0].y = v;
                _uvs[1].x = u2;
                _uvs[1].y = v2;
                _uvs[2].x = u2;
                _uvs[2].y = v;
                _uvs[3].x = u;
                _uvs[3].y = v2;

                _mesh.vertices = _vertices;
                _mesh.uv = _uvs;
                // The atlas goes through the property block, so this renderer gets its own texture
                // without changing the shared material.
                _propertyBlock.SetTexture(_mainTextureID, atlas);
                _meshRenderer.SetPropertyBlock(_propertyBlock);
                Initialize();
            }
        }

        protected IEnumerator DespawnRoutine()
        {
            if (_scaleTweener != null)
            {
                OnDespawnBegin();

                // Scale eases from full to zero on a cubic-in curve, with a duration of 0.75.
                _scaleTweener.Start(Vector2.one, Vector2.zero, EasingTypes.CubicIn, 0.75f);

                while (_scaleTweener.State == TweenState.Running)
                {
                    // The current value is applied before Update, so each frame shows the previous
                    // step's scale. Assigning a Vector2 sets z to 0.
                    if (transform != null)
                        transform.localScale = _scaleTweener.Value;

                    _scaleTweener.Update();
                    yield return null;
                }
                // Hiding the renderer and restoring unit scale leave the pooled object ready for
                // its next CreateCustomSprite, which re-enables the renderer.
                if (_meshRenderer != null)
                    _meshRenderer.enabled = false;
                if (transform != null)
                    transform.localScale = Vector2.one;

                OnDespawnEnd();
            }
        }
    }
}
