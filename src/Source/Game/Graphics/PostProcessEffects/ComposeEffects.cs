/*
 * Renders a glow pass for registered renderers and adds it over the main image. A hidden camera,
 * created once and shared through a static field, draws only the renderers in _effectTargets into
 * a full-size texture via a command buffer. OnRenderImage then bright-passes that texture down to
 * a fifth of the camera size, optionally blurs it horizontally and vertically, and composes the
 * result onto the source image. With no camera, command buffer or targets, the frame is copied
 * through unchanged.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace Source.Game.Graphics.PostProcessEffects {
    public class ComposeEffects : MonoBehaviour {
        public struct ShaderUniforms {
            public static int TexelSize = Shader.PropertyToID("_TexelSize");
            public static int BlurTextureID = Shader.PropertyToID("_SourceTex");
            public static int BloomIntensityID = Shader.PropertyToID("_BloomIntensity");
            public static int BlurSpreadID = Shader.PropertyToID("_BlurSpread");
        }

        /// <summary>
        /// Static and public, so any code can add or remove targets, and every instance draws the
        /// same list.
        /// </summary>
        public static List<EffectTarget> _effectTargets = new List<EffectTarget>();
        [SerializeField]
        private bool _addGaussianBlur = false;
        [SerializeField]
        private int _blurIterations = 1;
        [SerializeField]
        private float _bloomIntensity = 1f;
        [SerializeField]
        private float _blurSpread = 1.8f;
        /// <summary>
        /// Shared across instances: InitCamera builds it only while it is null, and OnDestroy of
        /// any instance destroys it and clears the field.
        /// </summary>
        private static Camera _renderCamera;

        /// <summary>
        /// Divisor for the bloom buffers; a 1920x1080 camera gives 384x216 and a texel size of
        /// 1/384 by 1/216.
        /// </summary>
        private const int DownsampleSize = 5;
        private int _downSampleWidth;
        private int _downSampleHeight;
        private Material _blurMaterialH;
        private Material _blurMaterialV;
        private Material _composeMaterial;
        private Material _brightpassMaterial;
        private RenderTexture _targetTexture;
        private CommandBuffer _commandBuffer;

        /// <summary>
        /// Everything is sized from the camera's pixel size at this moment; the target texture and
        /// downsample sizes are not updated later.
        /// </summary>
        private void Start() {
            _blurMaterialH = new Material(Shader.Find("Custom/BlurH"));
            _blurMaterialV = new Material(Shader.Find("Custom/BlurV"));
            _composeMaterial = new Material(Shader.Find("Custom/Compose"));
            _brightpassMaterial = new Material(Shader.Find("Custom/Brightpass"));

            InitCamera();

            if (_renderCamera != null) {
                int cameraWidth = _renderCamera.pixelWidth;
                int cameraHeight = _renderCamera.pixelHeight;

                _targetTexture = new RenderTexture(cameraWidth, cameraHeight, 16);
                _commandBuffer = new CommandBuffer();

                if (_commandBuffer == null)
                    Debug.LogError("COMMAND BUFFER IS NULL");

                // Attached once here; OnRenderImage refills it each frame before rendering the
                // camera.
                _renderCamera.AddCommandBuffer(CameraEvent.BeforeImageEffects, _commandBuffer);

                _downSampleWidth = cameraWidth / DownsampleSize;
                _downSampleHeight = cameraHeight / DownsampleSize;

                _brightpassMaterial.SetFloat(ShaderUniforms.BlurSpreadID, _blurSpread);
                _brightpassMaterial.SetVector(ShaderUniforms.TexelSize, new Vector2(1.0f / _downSampleWidth, 1.0f / _downSampleHeight));

                _blurMaterialH.SetVector(ShaderUniforms.TexelSize, new Vector2(1.0f / _downSampleWidth, 1.0f / _downSampleHeight));
                _blurMaterialV.SetVector(ShaderUniforms.TexelSize, new Vector2(1.0f / _downSampleWidth, 1.0f / _downSampleHeight));
            } else {
                Debug.LogError("Post Process Render Camera Has Not Been Set In the inspector");
            }
        }

        /// <summary>
        /// Also creates the camera on enable, which runs before Start, so Start normally finds it
        /// already built.
        /// </summary>
        private void OnEnable() {
            InitCamera();
        }

        private void OnDestroy() {
            if(_renderCamera != null) {
                Destroy(_renderCamera.gameObject);
            }
            _renderCamera = null;

            Destroy(_brightpassMaterial);
            Destroy(_blurMaterialV);
            Destroy(_blurMaterialH);
            Destroy(_composeMaterial);

            _brightpassMaterial = null;
            _blurMaterialH = null;
            _blurMaterialV = null;
            _composeMaterial = null;
        }

        /// <summary>
        /// The order matters: targets must be drawn into _targetTexture by the manual Render before
        /// the bloom chain can read it.
        /// </summary>
        private void OnRenderImage(RenderTexture source, RenderTexture destination) {
            if (_renderCamera == null || _commandBuffer == null || _effectTargets == null || _effectTargets.Count == 0) {
                UnityEngine.Graphics.Blit(source, destination);
                return;
            }

            // Cleared first because the buffer stays attached and would otherwise replay the
            // previous frame's draws as well.
            _commandBuffer.Clear();

            _renderCamera.targetTexture = _targetTexture;

            _commandBuffer.SetRenderTarget(_targetTexture);
            _commandBuffer.ClearRenderTarget(true, true, Color.black);

            foreach (EffectTarget effectTarget in _effectTargets) {
                effectTarget.ApplyPerRendererData();
                // Uses the target's emissive material when set, otherwise the renderer's own
                // material.
                _commandBuffer.DrawRenderer(effectTarget.EffectRenderer, effectTarget.EmissiveMaterial != null ? effectTarget.EmissiveMaterial : effectTarget.EffectRenderer.material);
            }

            _renderCamera.Render();

            var rtW = _targetTexture.width;
            var rtH = _targetTexture.height;

            RenderTexture bloomTexA = RenderTexture.GetTemporary(_downSampleWidth, _downSampleHeight, 0);
            RenderTexture bloomTexB = _targetTexture;
            RenderTexture bloomTexBDownSample = RenderTexture.GetTemporary(_downSampleWidth, _downSampleHeight, 0);

            _blurMaterialH.SetFloat(ShaderUniforms.BlurSpreadID, _blurSpread);
            _blurMaterialV.SetFloat(ShaderUniforms.BlurSpreadID, _blurSpread);

            // The first pass reads the full-size texture; later passes reread the downsampled
            // result, so two iterations run the bright pass four times. If _blurIterations is 0,
            // the compose step uses the full-size texture.
            for (int i = 0; i < _blurIterations; ++i) {
                UnityEngine.Graphics.Blit(bloomTexB, bloomTexA, _brightpassMaterial);
                UnityEngine.Graphics.Blit(bloomTexA, bloomTexBDownSample, _brightpassMaterial);

                bloomTexB = bloomTexBDownSample;
            }

            // Blurs horizontally into bloomTexA and vertically back into bloomTexB.
            if (_addGaussianBlur) {
                UnityEngine.Graphics.Blit(bloomTexB, bloomTexA, _blurMaterialH);
                UnityEngine.Graphics.Blit(bloomTexA, bloomTexB, _blurMaterialV);
            }

            _composeMaterial.SetFloat(ShaderUniforms.BlurSpreadID, _blurSpread);
            _composeMaterial.SetFloat(ShaderUniforms.BloomIntensityID, _bloomIntensity);
            _composeMaterial.SetTexture(ShaderUniforms.BlurTextureID, bloomTexB);
            _composeMaterial.SetVector(ShaderUniforms.TexelSize, new Vector2(1.0f / rtW, 1.0f / rtH));

            // The compose material receives the bloom texture as _SourceTex and a texel size for
            // the full-size texture.
            UnityEngine.Graphics.Blit(source, destination, _composeMaterial);

            // Only the two temporaries are released; bloomTexB points at one of them or at
            // _targetTexture, which is kept.
            RenderTexture.ReleaseTemporary(bloomTexA);
            RenderTexture.ReleaseTemporary(bloomTexBDownSample);
        }

        private void InitCamera() {
            if (_renderCamera == null) {
                var copyGo = new GameObject("PostProcessCamera");
                var copyTransform = copyGo.transform;
                copyTransform.parent = this.transform;
                copyTransform.localPosition = Vector3.zero;
                copyTransform.rotation = Quaternion.identity;

                copyGo.tag = "Untagged";

                _renderCamera = copyGo.AddComponent<Camera>();
                _renderCamera.useOcclusionCulling = false;
                _renderCamera.allowHDR = false;
                _renderCamera.allowMSAA = false;
                // Disabled so it never renders on its own; OnRenderImage calls Render explicitly.
                _renderCamera.enabled = false;
                _renderCamera.depth = -10;
                _renderCamera.orthographic = false;

                //Only draw effect layers
                _renderCamera.cullingMask = 1 << 17;

                _renderCamera.clearFlags = CameraClearFlags.Color;
                _renderCamera.backgroundColor = Color.black;
            }
        }
    }
}
