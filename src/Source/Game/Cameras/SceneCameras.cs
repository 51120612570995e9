/*
 * Exposes the serialized UI and scene cameras through ISceneCameras. Awake logs an error for each
 * reference left unset, and both references are cleared on destroy.
 */
using UnityEngine;
using SBM;

namespace Source.Game.Cameras
{
    public sealed class SceneCameras : SBMBehaviour, ISceneCameras
    {
        [SerializeField]
        private Camera _uiCamera;
        [SerializeField]
        private Camera _sceneCamera;

        /// <summary>
        /// Either property returns null if its field was never assigned, because Awake only logs
        /// the problem and does not halt the object.
        /// </summary>
        public Camera UICamera => _uiCamera;

        public Camera SceneCamera => _sceneCamera;

        protected override void Awake()
        {
            base.Awake();

            if(_uiCamera == null)
            {
                LogError( "UICamera reference not set! GameObject: {0}" , name );
            }

            if(_sceneCamera == null)
            {
                LogError( "Scene camera reference not set! GameObject: {0}", name );
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            _uiCamera = null;
            _sceneCamera = null;
        }
    }
}
