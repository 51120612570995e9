using NorviRio.Core;
using SBM.DependencyInjection;
using SBM.DependencyInjection.Installers;
using Source.Core.ZalbenexClientService;
using Source.Game.PlatformConfig;
using Source.Game.UI.Menus.Settings;
using UnityEngine;

namespace Source.Game.InputDevices
{
    public sealed class InputDeviceInstaller : DelayInstaller
    {
        [SerializeField] private Transform _reticle;
        [SerializeField] private Joystick _left;
        [SerializeField] private Joystick _right;
        [SerializeField] private GameObject _virtualController;
        
        public override void InstallBindings(SBM.DependencyInjection.Containers.IContainer container)
        {
            PlayerInputState playerInputState = new PlayerInputState();
            container.Bind<IInputService>().AsSingle<InputService>().NonLazy();
            container.Bind<InputDeviceSignals>().AsSingle<InputDeviceSignals>();
            
            bool isMobile = false;
            
            if (isMobile == true)
            {
            }
            else
            {
                container.Bind<IInputDevice>().AsSingle<MobileInputDevice>()
                    .WithArguments(playerInputState, _left, _right, _virtualController)
                    .NonLazy();
            }

            container.BindSelf<AdaptiveControllerSignal>();
            container.BindSelf<ShowVirtualControlsSignal>();
            container.BindSelf<VirtualJoystickLayoutSignal>();
            container.BindSelf<MouseSensitivityChangedSignal>();
        }

        private void Start()
        {
            DelayInject<IInputDevice, IZalbenexClientService>();
        }
    }
}
