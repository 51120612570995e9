/*
 * The routine is wrapped in Run, which the owner runs as a coroutine. Run clears the running flag
 * when the routine ends, and Stop clears it when the routine is stopped early.
 */
using System.Collections;
using UnityEngine;

namespace SBM
{
    /// <summary>
    /// A handle to a coroutine started with SBMStartCoroutine: tells whether it still runs and stops it.
    /// </summary>
    public class SBMCoroutine
    {
        private readonly MonoBehaviour _owner;
        private Coroutine _coroutine;
        private bool _running;

        internal SBMCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            _owner = owner;
            _running = true;
            _coroutine = owner.StartCoroutine(Run(routine));
        }

        public bool IsRunning => _running;

        public void Stop()
        {
            if (!_running)
            {
                return;
            }

            _running = false;
            if (_coroutine != null && _owner != null)
            {
                _owner.StopCoroutine(_coroutine);
            }

            _coroutine = null;
        }

        private IEnumerator Run(IEnumerator routine)
        {
            // Yielding the enumerator runs it as a nested coroutine, so the lines below run only
            // after it completes.
            yield return routine;
            _running = false;
            _coroutine = null;
        }
    }
}
