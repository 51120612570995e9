/*
 * Awake caches the transform and creates a logger named after the concrete type; the logging
 * helpers and Logger all go through CurrentLogger.
 */
using System.Collections;
using SBM.Logging;
using UnityEngine;

namespace SBM
{
    /// <summary>
    /// Base of the project's behaviours: caches the transform and a logger in Awake, and offers logging and
    /// coroutines with a handle.
    /// </summary>
    public abstract class SBMBehaviour : MonoBehaviour
    {
        protected Transform _transform;
        protected ISBMLog _logger;

        /// <summary>
        /// Before Awake has run the cached field is null, so the engine's transform is read
        /// instead.
        /// </summary>
        public Transform Transform => _transform != null ? _transform : transform;

        protected virtual void Awake()
        {
            _transform = transform;
            _logger = new SBMLog(GetType().Name);
        }

        protected virtual void OnDestroy()
        {
        }

        protected void Log(string message, params object[] args)
        {
            CurrentLogger.Log(message, args);
        }

        protected void LogWarning(string message, params object[] args)
        {
            CurrentLogger.LogWarning(message, args);
        }

        protected void LogError(string message, params object[] args)
        {
            CurrentLogger.LogError(message, args);
        }

        protected SBMCoroutine SBMStartCoroutine(IEnumerator routine)
        {
            return new SBMCoroutine(this, routine);
        }

        protected ISBMLog Logger => CurrentLogger;

        /// <summary>
        /// Created on first use if Awake has not run, or if a subclass's Awake skipped the base, so
        /// logging never meets a null logger.
        /// </summary>
        private ISBMLog CurrentLogger => _logger ?? (_logger = new SBMLog(GetType().Name));
    }
}
