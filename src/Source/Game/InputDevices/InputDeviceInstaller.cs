/*
 * Dependency-injection installer that registers the input service, the input signals and one
 * IInputDevice. It picks the mobile device on mobile platforms and the desktop device everywhere
 * else. The scene references it holds are passed as constructor arguments to whichever device is
 * bound.
 */
using NorviRio.Core;
using SBM.DependencyInjection;
using SBM.DependencyInjection.Installers;
using Source.Core.ZalbenexClientService;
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
            // One PlayerInputState is created here and given to the bound device as an argument.
            PlayerInputState playerInputState = new PlayerInputState();
            container.Bind<IInputService>().AsSingle<InputService>().NonLazy();
            container.Bind<InputDeviceSignals>().AsSingle<InputDeviceSignals>();
            
            // The device type is chosen once, at install time, from Application.isMobilePlatform.
            // It is not re-checked later.
            bool isMobile = Application.isMobilePlatform;
            
            if (isMobile == true)
            {
                container.Bind<IInputDevice>().AsSingle<MobileInputDevice>()
                    .WithArguments(playerInputState, _left, _right, _virtualController)
                    .NonLazy();
            }
            else
            {
                // The desktop device gets only the reticle; the joysticks and the virtual
                // controller go only to the mobile device.
                container.Bind<IInputDevice>().AsSingle<DesktopInputDevice>()
                    .WithArguments(playerInputState, _reticle)
                    .NonLazy();
            }

            // These signals are bound to their own types so devices can receive them through their
            // constructors; for example, DesktopInputDevice takes MouseSensitivityChangedSignal.
            container.BindSelf<AdaptiveControllerSignal>();
            container.BindSelf<ShowVirtualControlsSignal>();
            container.BindSelf<VirtualJoystickLayoutSignal>();
            container.BindSelf<MouseSensitivityChangedSignal>();
        }

        /// <summary>
        /// At Start it calls DelayInject for IInputDevice and IZalbenexClientService.
        /// </summary>
        private void Start()
        {
            DelayInject<IInputDevice, IZalbenexClientService>();
        }
    }
}
