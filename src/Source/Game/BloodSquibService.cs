/*
 * Connects the local pawn-hit signal to the blood spurt pool for the lifetime of the service. The
 * constructor registers OnPlayerDamaged on the signal, and Dispose unregisters it and clears the
 * pool. A missing signal or factory is logged rather than thrown, so the service is still built
 * with null dependencies.
 */
using Source.Core.ZalbenexClientService;
using Source.Game.Factories;
using Source.Game.VisualEffects;
using System;
using NorviRio.Core;
using SBM.Logging;

namespace Source.Game
{
    public sealed class BloodSquibService : IDisposable
    {
        private LocalPawnHitSignal                  _pawnHitSignal;
        private ISBMLog                           _logger;
        private BloodSpurtFactory                   _bloodSpurtFactory;

        public BloodSquibService(LocalPawnHitSignal playerHitSignal, ISBMLog logger, BloodSpurtFactory bloodSpurtFactory)
        {
            _logger                         = logger;
            _pawnHitSignal                  = playerHitSignal;
            _bloodSpurtFactory          = bloodSpurtFactory;
            
            // Registration is skipped when the signal is null, and Dispose checks for null in the
            // same way before it unregisters.
            if (_pawnHitSignal != null)
            {
                _pawnHitSignal.Register(OnPlayerDamaged);
            }
            else
            {
                _logger.LogError("_pawnHitSignal Failed to be injected into the Blood Squib Service");
            }
            
            if (_bloodSpurtFactory == null)
            {
                _logger.LogError("Blood Spurt Factory failed to be injected into the Blood Squib Service");
            }
        }
        
        public void Dispose()
        {
            if (_pawnHitSignal != null)
            {
                // The handler passed here must be the same method group that was registered, or it
                // stays attached to the signal.
                _pawnHitSignal.UnRegister(OnPlayerDamaged);
            }

            if (_bloodSpurtFactory != null)
            {
                _bloodSpurtFactory.Clear();
            }
            
            _logger                         = null;
            _pawnHitSignal                  = null;
        }

        private void OnPlayerDamaged(Vector2D hitLocation, Vector2D normal, Vector2D velocity)
        {
                
        }

        /// <summary>
        /// Returns a finished squib to the pool, then removes this handler so a reused squib does
        /// not call it again when it next completes.
        /// </summary>
        private void OnSquibAnimationComplete(BloodSquib sourceSquib)
        {
            //Return paticle to pool since it's completed its animation
            _bloodSpurtFactory.Despawn(sourceSquib);
            sourceSquib.BloodBurstComplete -= OnSquibAnimationComplete;
        }

    }
}
