/*
 * Bomb pickup view that adds an explosion to the base pickup behaviour. Explode hides the
 * GameObject and, if an explosion effect is assigned, plays it at the object's current position
 * through the injected visual effect service.
 */
using NeonUnityClient;
using SBM.DependencyInjection;
using Source.Core.ZalbenexClientService;
using Source.Game.Data;
using Source.Game.Util;
using UnityEngine;
using Source.Game.VisualEffects;
using Source.Core.NeonService;

using SBM;
namespace Source.Game.Objects.Other.Client
{
    public class BombPickupFacade : NeonPickupFacade
    {
        private IVisualEffectService _visualEffectService;

        [SerializeField]
        private VisualEffectData Explosion;

        [Inject]
        public IVisualEffectService VisualEffectService
        {
            set => _visualEffectService = value;
        }

        public void Explode()
        {
            gameObject.SetActive(false);
            if (Explosion != null)
            {
                _visualEffectService.Play(Explosion, _transform.position, false);
            }
        }
    }
}
