/*
 * A pooled preview shows a shader wipe that counts down toward a scheduled time measured in
 * network time, then hides itself. Initialize creates the property block and subscribes to the
 * cancellation signal, which Dispose undoes. SetScheduledDespawn must be called before Tick,
 * because Tick divides by the duration it stores. Release runs either when the end time passes or
 * when spawns are cancelled.
 */
using NorviRio.Core;
using SBM;
using SBM.DependencyInjection;
using SBM.DependencyInjection.Factories;
using SBM.Tickers;
using Source.Core.ZalbenexClientService;
using Source.Core.NeonService;
using Source.Core.Util;
using UnityEngine;

namespace Source.Game.Objects.Pickups
{
    /// <summary>
    /// A preview item to show when an item will spawn
    /// </summary>
    public class ScheduledPickupObject : SBMBehaviour, IInitialize, IPoolable, ITickable
    {
        #region Variables
        /// <summary>
        /// Looked up once and shared by all instances, so Tick avoids a string lookup each frame.
        /// </summary>
        private static int _wipeProperty = Shader.PropertyToID("_Wipe");

        private INeonService _neonService;
        private PickupSpawnsCancelledSignal _pickupSpawnsCancelledSignal;
        private bool _active = true;
        private double _scheduledStartTime;
        private double _scheduledEndTime;
        private double _duration;

        [SerializeField] private Renderer _previewRenderer;
        private MaterialPropertyBlock _propBlock;
        #endregion

        #region Properties
        
        [Inject]
        public INeonService NeonService { set => _neonService = value; }

        [Inject]
        public PickupSpawnsCancelledSignal PickupSpawnsCancelledSignal { set => _pickupSpawnsCancelledSignal = value; }

        public bool Active => _active;
        #endregion

        #region Methods
        public void Initialize()
        {
            _propBlock = new MaterialPropertyBlock();
            _previewRenderer.GetPropertyBlock(_propBlock);

            // Without an injected signal, the preview can only end by reaching its end time.
            if (_pickupSpawnsCancelledSignal != null)
            {
                _pickupSpawnsCancelledSignal.Event += OnPickupSpawnsCancelled;
            }
        }
        public void Dispose()
        {
            if (_pickupSpawnsCancelledSignal != null)
            {
                _pickupSpawnsCancelledSignal.Event -= OnPickupSpawnsCancelled;
            }
        }
        public void Create()
        {
            _active = true;

            base.gameObject.SetActive(true);
        }
        public void Release()
        {
            _active = false;

            base.gameObject.SetActive(false);
        }

        public void SetScheduledDespawn(double startTime, double scheduledDespawnTime)
        {
            _scheduledStartTime = startTime;
            _scheduledEndTime = scheduledDespawnTime;
            // If start equals end, Tick's division gives infinity or NaN instead of throwing.
            _duration = _scheduledEndTime - _scheduledStartTime;
        }

        public void Tick()
        {
            double uptime = _neonService.NetworkTime - _scheduledStartTime;
            // Example: start 10, end 20, network time 15 gives 0.5; after the 0.1 offset the wipe
            // becomes 0.6, and at the end time it is 0.1.
            double percent = uptime / _duration;

            percent -= 0.1;

            // Re-reading the block keeps any other per-renderer properties when it is written
            // back.
            _previewRenderer.GetPropertyBlock(_propBlock);

            _propBlock.SetFloat(_wipeProperty, (float)(1 - percent));

            _previewRenderer.SetPropertyBlock(_propBlock);

            if (_neonService.NetworkTime >= _scheduledEndTime)
            {
                Release();
            }
        }

        private void OnPickupSpawnsCancelled()
        {
            Release();
        }
        #endregion
    }
}
