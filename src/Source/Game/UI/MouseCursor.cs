/*
 * Resets the system cursor by unlocking it, waiting two frames and confining it, through a
 * coroutine started on the injected coroutine service.
 */
using SBM;
using SBM.DependencyInjection;
using UnityEngine;

namespace Source.Game.UI
{
    public class MouseCursor
    {
        private SBMCoroutine _resetCursorRoutine;
        private ICoroutine _coroutineService;

        uint SPI_SETMOUSESPEED = 0x0071;
        uint SPI_GETMOUSESPEED = 0x0070;

        public MouseCursor(ICoroutine coroutineService)
        {
            _coroutineService = coroutineService;
        }
        
        public void ResetMouseCursor()
        {
            // Stops a reset still in progress, so two resets never interleave their lock-state
            // changes.
            if (_resetCursorRoutine != null && _resetCursorRoutine.IsRunning)
            {
                _resetCursorRoutine.Stop();
            }
            _resetCursorRoutine = _coroutineService.SBMStartCoroutine(ResetCursorRoutine());
        }

        /// <summary>
        /// The two yields put the unlock and the confine on separate frames.
        /// </summary>
        private System.Collections.IEnumerator ResetCursorRoutine()
        {
            Cursor.lockState = CursorLockMode.None;
            yield return null;
            yield return null;
            Cursor.lockState = CursorLockMode.Confined;
        }
        
    public uint GetMouseSpeed()
    {
        uint pvParam = 0;
        return pvParam;
    }

    public void SetMouseSpeed(uint mouseSpeed)
    {
    }

    
}}
