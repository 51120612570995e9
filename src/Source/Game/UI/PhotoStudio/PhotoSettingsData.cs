/*
 * A ScriptableObject asset, created from the "Data/Photo Settings" menu, that describes one photo.
 * It holds the subject pose and scale, the camera pose and lens values, and the output image size,
 * depth and format. Photographer.StageAsset reads every field. UpdatePhotoSettingsData writes back
 * only the poses, scale and lens values.
 */
namespace Source.Game.UI.PhotoStudio
{
    using UnityEngine;

    [CreateAssetMenu(menuName = "Data/Photo Settings")]
    public sealed class PhotoSettingsData : ScriptableObject
    {
        [Header("Subject Data")]
        [SerializeField]
        private SYBEVANOrientation _subjectOrientation;

        [Header("Camera Data")]
        [SerializeField]
        private SYBEVANOrientation _cameraOrientation;

        /// <summary>
        /// Passed directly to the RenderTexture constructor in Photographer.StageAsset.
        /// </summary>
        [SerializeField]
        private RenderTextureFormat _format;

        [SerializeField]
        private Vector3 _scale = Vector3.one;

        [SerializeField]
        private float _fieldOfView = 60.0f;

        [SerializeField]
        private float _nearClipPlane = 0.3f;

        [SerializeField]
        private float _farClipPlane = 1000.0f;

        [Header("Image Data")]
        [SerializeField]
        private int _width = 100;

        [SerializeField]
        private int _height = 100;

        /// <summary>
        /// Passed as the depth-buffer bit count to the RenderTexture constructor.
        /// </summary>
        [SerializeField]
        private int _depth = 16;

        public SYBEVANOrientation SubjectOrientation { get => _subjectOrientation; set => _subjectOrientation = value; }
        public Vector3 Scale { get => _scale; set => _scale = value; }

        public SYBEVANOrientation CameraOrientation { get => _cameraOrientation; set => _cameraOrientation = value; }
        public float FieldOfView { get => _fieldOfView; set => _fieldOfView = value; }
        public float NearClipPlane { get => _nearClipPlane; set => _nearClipPlane = value; }
        public float FarClipPlane { get => _farClipPlane; set => _farClipPlane = value; }

        public int Width { get => _width; set => _width = value; }
        public int Height { get => _height; set => _height = value; }
        public int Depth { get => _depth; set => _depth = value; }

        public RenderTextureFormat Format { get => _format; set => _format = value; }
    }
}
