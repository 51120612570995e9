/*
 * Renders a GameObject offscreen into a texture. Snap first calls StageAsset, which clears the
 * subject root, parents the subject there, moves everything onto layer 29, poses subject and
 * camera from the settings, and creates a render texture. Snap then enables the camera, renders
 * into that texture, copies the pixels into a new Texture2D, and tears down the render texture,
 * camera target and, optionally, the subject. The resulting texture stays in _texture until
 * CleanUp destroys it. UpdatePhotoSettingsData works in the other direction, copying the live
 * subject and camera transforms and lens values back into the staged settings asset.
 */
namespace Source.Game.UI.PhotoStudio
{
    using UnityEngine;
    using SBM;
    using SBM.Logging;
    using SBM.DependencyInjection;

    public class Photographer : SBMBehaviour, IInitialize
    {
        /// <summary>
        /// Default for the pixelsPerUnit parameter of the Snap methods.
        /// </summary>
        private const int _defaultPixelsPerUnit = 32;

        private PhotoSettingsData _settings = null;
        private RenderTexture _renderTexture = null;
        private GameObject _subject = null;
        private Texture2D _texture = null;

        [SerializeField]
        private Camera _camera = null;

        [SerializeField]
        private Transform _subjectRootTransform = null;

        public Photographer()
        {

        }

        public PhotoSettingsData PhotoSettings { get => _settings; }
        public RenderTexture RenderTexture { get => _renderTexture; }
        /// <summary>
        /// Each read allocates a new, blank ARGB32 texture sized to the render texture. It is null
        /// outside staging, because Snap clears _renderTexture.
        /// </summary>
        public Texture2D Texture2D
        {
            get
            {
                if (_renderTexture != null)
                {
                    return new Texture2D(_renderTexture.width, _renderTexture.height, TextureFormat.ARGB32, false);
                }
                return null;
            }
        }

        protected override void Awake()
        {
            base.Awake();
        }

        /// <summary>
        /// Leaves the camera disabled so it renders only during Snap.
        /// </summary>
        public virtual void Initialize()
        {
            if (_subjectRootTransform == null)
            {
                LogError("Injection Failed -- Subject Trasnsform is Null");
            }

            if (_camera != null)
            {
                ActivateCamera(false);
            }
            else
            {
                LogError("Injection Failed -- Camera is null");
            }

            _renderTexture = null;
        }

        public Texture2D Snap(GameObject subject, PhotoSettingsData settings, bool destroySubject = true, int pixelsPerUnit = _defaultPixelsPerUnit)
        {
            StageAsset(subject, settings);

            // Null settings or subject make StageAsset return before creating a render texture, so
            // Snap returns null.
            if (_renderTexture == null)
            {
                return null;
            }

            ActivateCamera(true);

            LinkTexture(true);

            // ReadPixels copies from RenderTexture.active, so the active target must be set before
            // reading and cleared afterwards.
            RenderTexture.active = _renderTexture;

            _camera.Render();

            int width = _renderTexture.width;
            int height = _renderTexture.height;

            // Same size as the render texture, so settings of 100 by 100 give a 400 by 400 image
            // in half-precision RGBA.
            _texture = new Texture2D(width, height, TextureFormat.RGBAHalf, false);

            _texture.ReadPixels(new Rect(0, 0, width, height), 0, 0);
            _texture.Apply();

            RenderTexture.active = null;

            LinkTexture(false);
            ActivateCamera(false);

            // The render texture is destroyed after every snap; the next StageAsset creates a new
            // one.
            DestroyImmediate(_renderTexture);
            _renderTexture = null;

            if (destroySubject)
            {
                // When destroySubject is false, the subject stays parented under the subject root;
                // the next StageAsset destroys it with the other children.
                DestroyImmediate(_subject);
            }

            _renderTexture = null;
            _settings = null;
            _subject = null;

            // Only the latest texture is tracked; a second Snap overwrites _texture, so CleanUp
            // will no longer destroy the earlier one.
            return _texture;
        }

        public void CleanUp()
        {
            // Sprites made by SnapSprite use this texture, so calling this while such a sprite is
            // still shown destroys the sprite's texture.
            Destroy(_texture);
            _texture = null;
        }

        public byte[] SnapPNG(GameObject subject, PhotoSettingsData settings, bool destroySubject = true, int pixelsPerUnit = _defaultPixelsPerUnit)
        {
            Texture2D texture = Snap(subject, settings, destroySubject, pixelsPerUnit);

            // If Snap returns null, this call throws.
            return texture.EncodeToPNG();
        }

        public Sprite SnapSprite(GameObject subject, PhotoSettingsData settings, bool destroySubject = true, int pixelsPerUnit = _defaultPixelsPerUnit)
        {
            Texture2D texture = Snap(subject, settings, destroySubject, pixelsPerUnit);

            // A pivot of Vector2.zero puts the sprite's origin at its bottom-left corner.
            return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);
        }

        public void StageAsset(GameObject subject, PhotoSettingsData settings)
        {
            _settings = settings;

            if (_settings == null)
            {
                LogError("Photo Settings are null for this Photographable!");
                return;
            }

            if (subject == null)
            {
                LogError("No subject provided!");
                return;
            }

            // Destroy is deferred until the end of the frame, so childCount stays the same during
            // this loop, and SetActive(false) hides the old children right away.
            for (int i = 0; i < _subjectRootTransform.childCount; i++)
            {
                _subjectRootTransform.GetChild(i).gameObject.SetActive(false);
                Destroy((_subjectRootTransform.GetChild(i).gameObject));
            }

            _subject = subject;

            // Passing false keeps the subject's local transform values instead of its world
            // position.
            _subject.transform.SetParent(_subjectRootTransform, false);

            var allTransforms = _subjectRootTransform.GetComponentsInChildren<Transform>();

            for (int i = 0; i < allTransforms.Length; i++)
            {
                // Covers every object under the root, including old children that are still
                // waiting to be destroyed.
                allTransforms[i].gameObject.layer = 29;
            }

            Transform subjectTransform = _subject.transform;

            // Position and rotation are set in world space, and scale in local space, matching
            // what UpdatePhotoSettingsData reads back.
            subjectTransform.position = _settings.SubjectOrientation.Position;
            subjectTransform.rotation = _settings.SubjectOrientation.Rotation;
            subjectTransform.localScale = _settings.Scale;

            Transform cameraTransform = _camera.transform;

            cameraTransform.position = _settings.CameraOrientation.Position;
            cameraTransform.rotation = _settings.CameraOrientation.Rotation;

            _camera.fieldOfView = _settings.FieldOfView;
            _camera.nearClipPlane = _settings.NearClipPlane;
            _camera.farClipPlane = _settings.FarClipPlane;

            // Renders at four times the configured width and height.
            _renderTexture = new RenderTexture(_settings.Width * 4, _settings.Height * 4, _settings.Depth, _settings.Format);

            // Requests 16 samples per pixel for multisample anti-aliasing.
            _renderTexture.antiAliasing = 16;
        }

        public void ActivateCamera(bool isActive)
        {
            _camera.enabled = isActive;
            // The background is reset to Color.clear, transparent black, on every call, whether
            // the camera is being enabled or disabled.
            _camera.backgroundColor = Color.clear;
        }

        public void LinkTexture(bool isLinked)
        {
            if (isLinked == true)
            {
                _camera.targetTexture = _renderTexture;
            }
            else
            {
                _camera.targetTexture = null;
            }
        }

        /// <summary>
        /// Works only between StageAsset and the end of Snap, because Snap clears both _subject and
        /// _settings. The changes are written into the shared settings asset itself, but Width,
        /// Height, Depth and Format are left unchanged.
        /// </summary>
        public PhotoSettingsData UpdatePhotoSettingsData()
        {
            if (_subject == null)
            {
                LogError("No Photographable set up!");
                return null;
            }

            if (_settings == null)
            {
                LogError("PhotoSettingsData not set!");

                return null;
            }

            Transform subjectTransform = _subject.transform;

            _settings.SubjectOrientation = new SYBEVANOrientation
            {
                Position = subjectTransform.position,
                Rotation = subjectTransform.rotation
            };

            _settings.Scale = subjectTransform.localScale;

            Transform cameraTransform = _camera.transform;

            _settings.CameraOrientation = new SYBEVANOrientation
            {
                Position = cameraTransform.position,
                Rotation = cameraTransform.rotation
            };

            _settings.FieldOfView = _camera.fieldOfView;
            _settings.NearClipPlane = _camera.nearClipPlane;
            _settings.FarClipPlane = _camera.farClipPlane;

            return _settings;
        }
    }
}
