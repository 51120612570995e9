/*
 * A pooled seeker object: each Create clears its ribbon trail and turns its renderers back on, and
 * SetRenderersEnabled shows or hides all those renderers together, logging any missing ones.
 */
namespace Source.Game.UI.Gameplay
{
    using SBM.DependencyInjection.Factories;
    using UnityEngine;

    public sealed class PlayerSeeker : MonoPoolable
    {
        [SerializeField]
        private Renderer[] _renderers = null;

        [SerializeField]
        private RibbonTrial _trail = null;

        /// <summary>
        /// Only exposed read-only through DelayBeforeSeeking; nothing in this class uses it.
        /// </summary>
        [SerializeField]
        private float _delayBeforeSeeking = 0.0f;

        [SerializeField]
        private PlayerSeekerType _playerSeekerType;

        public float DelayBeforeSeeking
        {
            get { return _delayBeforeSeeking; }
        }

        public PlayerSeekerType PlayerSeekerType
        {
            get { return _playerSeekerType; }
        }

        public override void Create()
        {
            base.Create();

            if (_trail != null)
            {
                // Runs on every Create, so whatever the trail held before this spawn is cleared.
                _trail.Clear();
            }
            else
            {
                LogError("PlayerSeeker " + name + " doesn't have a Trail set!");
            }

            SetRenderersEnabled(true);
        }

        public void SetRenderersEnabled(bool newEnabled)
        {
            // A null entry is logged and skipped, not fatal, so the remaining renderers still
            // change.
            for (int i = 0; i < _renderers.Length; i++)
            {
                if (_renderers[i] != null)
                {
                    _renderers[i].enabled = newEnabled;
                }
                else
                {
                    LogError("PlayerSeeker " + name + " contains a null renderer!");
                }
            }
        }
    }
}
