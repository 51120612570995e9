/*
 * Holds an ICameraController supplied by property injection, checks in Initialize that it arrived
 * and logs an error if not, and clears the reference when destroyed.
 */
using SBM;
using SBM.DependencyInjection;

namespace Source.Game.Cameras
{
    public sealed class CameraControllerInjector : SBMBehaviour, IInitialize
    {
        private ICameraController _cameraController;

        [Inject]
        public ICameraController CameraController
        {
            get => _cameraController;
            set => _cameraController = value;
        }

        public void Initialize()
        {
            if (_cameraController == null)
            {
                LogError("CameraController failed to inject into CameraInjector!");
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Dropping the reference on destroy means this dead behaviour no longer points at the
            // controller.
            _cameraController = null;
        }
    }
}
