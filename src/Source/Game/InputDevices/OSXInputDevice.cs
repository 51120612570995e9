/*
 * Desktop input for macOS that builds a virtual cursor from mouse deltas instead of the absolute
 * mouse position. Each tick adds the scaled Mouse X and Mouse Y axes to _mousePosition, clamps it
 * to the screen, aims from the pawn's screen position toward it and moves the reticle there.
 * ShowDevice, gameplay state changes and in-game menus decide whether the cursor is locked for
 * play or released and confined.
 */
using SBM.DependencyInjection;
using SBM.DependencyInjection.Signals;
using SBM.Logging;
using Source.Core.Connectivity;
using Source.Core.NeonService;
using Source.Game.Cameras;
using Source.Game.Objects.Pawns.Client;
using Source.Game.Signals;
using Source.Game.UI.Gameplay;
using Source.Game.UI.Menus.Settings;
using UnityEngine;

namespace Source.Game.InputDevices
{
    public class OSXInputDevice : DesktopInputDevice
    {
        /// <summary>
        /// Cleared while an in-game menu is open, which freezes the reticle and aim direction.
        /// </summary>
        private bool _updateReticle;
        public OSXInputDevice(ISBMLog logger, InputDeviceSettings inputSettings,
            NorviRio.Core.PlayerInputState playerInputState, ISceneCameras sceneCameras, Transform reticile, 
            ICameraController cameraController, InputDeviceSignals inputDeviceSignals, ICoroutine coroutine, ReconnectingSignal reconnectingSignal, 
            ReconnectedSignal reconnectedSignal, ControllerInput controllerInput, UserSettingsData userSettingsData,
            MouseSensitivityChangedSignal mouseSensitivityChangedSignal, ApplicationPausedSignal applicationPausedSignal, InGameMenusSignal inGameMenusSignal, MenuButtonPressedSignal menuButtonPressedSignal)
            : base(logger, inputSettings, playerInputState, sceneCameras, reticile, cameraController, inputDeviceSignals, coroutine, reconnectingSignal, reconnectedSignal, controllerInput, userSettingsData, mouseSensitivityChangedSignal, applicationPausedSignal, inGameMenusSignal, menuButtonPressedSignal)
        {
            _updateReticle = true;
        }

        protected override void TickImplementation()
        {
            // The dodge key sets the queued-dodge flag on its key-down frame.
            if (_userSettingsData.ControllerSetttings.DesktopButtons.Dodge.GetKeyDown())
            {
                _dodgeQueued = true;
            }

            if (_localPlayer != null && _updateReticle)
            {
                Vector2 mouseMovement = Vector2.zero;
                mouseMovement.x = Input.GetAxis("Mouse X");
                mouseMovement.y = Input.GetAxis("Mouse Y");

                // Deltas are scaled by sensitivity: an axis value of 3 at sensitivity 2 moves the
                // virtual cursor 6 pixels.
                _mousePosition.x += mouseMovement.x * _userSettingsData.ControllerSetttings.MouseSensitivity;
                _mousePosition.y += mouseMovement.y * _userSettingsData.ControllerSetttings.MouseSensitivity;

                // Clamping keeps the virtual cursor on screen however far the mouse travels.
                _mousePosition.x = Mathf.Clamp(_mousePosition.x, 0f, Screen.width);
                _mousePosition.y = Mathf.Clamp(_mousePosition.y, 0f, Screen.height);

                _previousMousePosition = _mousePosition;

                _localPlayerScreenPos = _cameraController.Camera.WorldToScreenPoint(_localPlayer.Position);
                // Zeroing both depths makes the normalized aim direction purely horizontal and
                // vertical.
                _localPlayerScreenPos.z = _mousePosition.z = 0f;
                _direction = (_mousePosition - _localPlayerScreenPos).normalized;

                // The reticle is placed through the UI camera, and its depth flattened to zero.
                _reticlePosition = _sceneCameras.UICamera.ScreenToWorldPoint(_mousePosition);
                _reticlePosition.z = 0f;

                _reticle.position = _reticlePosition;
            }

            if (!IsControllerConnected)
            {
                // Menu cancel comes from the keyboard only while no controller is connected.
                Cancel = _userSettingsData.ControllerSetttings.DesktopButtons.Menu.GetKeyDown();
            }
        }

        public override void ShowDevice(bool visible = true)
        {
            ResetMousePosition();
            // The cursor is locked only while the pawn is spawned, the device is shown and no
            // controller is connected.
            var showMouse = visible && _gameplayUIState == GameplayUIState.Spawned && !IsControllerConnected;

            if (!showMouse && Cursor.lockState != CursorLockMode.Confined)
            {
                // Any other case goes through the coroutine to end up confined, unless it already
                // is.
                _coroutineService.StartCoroutine(ChangeCursorModeRoutine());
            }
            else if (showMouse)
            {
                Cursor.lockState = CursorLockMode.Locked;
            }
        }

        /// <summary>
        /// Sets the lock state to None, waits two frames, then confines the cursor.
        /// </summary>
        private System.Collections.IEnumerator ChangeCursorModeRoutine()
        {
            Cursor.lockState = CursorLockMode.None;
            yield return null;
            yield return null;
            Cursor.lockState = CursorLockMode.Confined;
        }

        protected override void OnGameplayUIStateChange(GameplayUIState state)
        {
            _gameplayUIState = state;

            // New system in place.
            if (_inGameMenusSignal.InMenus == InGameMenuSignalType.None)
            {
                _reticleGameObject.SetActive(_gameplayUIState == GameplayUIState.Spawned);
                ShowDevice(_gameplayUIState == GameplayUIState.Spawned);
            }
        }

        public override void ShowMouseInMenus(InGameMenuSignalType menuType)
        {
            // Reticle updates run only while no in-game menu is open.
            _updateReticle = _inGameMenusSignal.InMenus == InGameMenuSignalType.None;
            ShowDevice(_inGameMenusSignal.InMenus == InGameMenuSignalType.None);

            bool pauseMenu = _inGameMenusSignal.InMenus == InGameMenuSignalType.None;

            // With no menu open and the pawn not spawned, the cursor is shown and confined to the
            // window.
            if (pauseMenu && _gameplayUIState != GameplayUIState.Spawned)
            {
                Cursor.visible = true;
                Cursor.lockState = CursorLockMode.None;
                Cursor.lockState = CursorLockMode.Confined;
            }
        }

        /// <summary>
        /// Every pawn spawn, ghosted or not, locks the cursor.
        /// </summary>
        protected override void OnLocalPlayerPawnSpawned(bool isGhosted)
        {
            Cursor.lockState = CursorLockMode.Locked;
        }
    }
}
