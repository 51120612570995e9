/*
 * Sets the injected service's SpawnFacades flag one frame after Initialize, logs an error if
 * injection left the service null, and drops the reference on destroy.
 */
using System.Collections;
using System.Collections.Generic;
using SBM;
using SBM.DependencyInjection;
using Source.Core.ZalbenexClientService;
using Source.Core.NeonService;
using Source.Core.WebServices;
using Neon.Core.Client;
using TMPro;


namespace Source.Test.Neon
{
    
    public sealed class NeonGameplayInjector : SBMBehaviour, IInitialize
    {
        private const string LoadedTitle = "ARENA LOADED";
        
        private INeonService _neonService;
        private IZalbenexClientService _gameClientService;
        private IAPIService _apiService;
        
        /// <summary>
        /// Setter-only, so the injected value only lands in _neonService.
        /// </summary>
        [Inject]
        private INeonService NeonService { set => _neonService = value; }
        
        public void Initialize()
        {
            if (_neonService == null)
            {
                LogError("Neon Service not injected");
            }

            // Runs even when the service is missing, so the coroutine checks for null itself.
            StartCoroutine(InvokeSpawnFacades());
        }
        
        private IEnumerator InvokeSpawnFacades()
        {
            // Waits one frame before setting the flag.
            yield return null;
            if (_neonService != null)
            {
                _neonService.SpawnFacades = true;
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            _neonService = null;
        }
    }
}
