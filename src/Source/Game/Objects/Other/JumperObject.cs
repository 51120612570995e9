/*
 * Plays the jumper visual effect whenever the jumper-hit signal fires. Initialize subscribes
 * OnJumperHit, and Dispose unsubscribes and drops the signal reference, so a second Dispose does
 * nothing. Each hit plays the effect at the jumper's position, rotated about z by the jumper's
 * rotation in degrees.
 */
using System;
using SBM;
using SBM.DependencyInjection;
using Source.Core.ZalbenexClientService;
using Source.Game.Data;
using Source.Game.Objects.Pawns.Client;
using Source.Game.VisualEffects;
using UnityEngine;

namespace Source.Game.Objects.Other
{
    public sealed class JumperObject : SBMBehaviour, IInitialize, IDisposable
    {
        [SerializeField]
        private VisualEffectData _jumperVisualEffect;

        private JumperHitSignal _jumperHitSignal;
        private IVisualEffectService _visualEffectService;

        [Inject]
        public JumperHitSignal JumperHitSignal { set => _jumperHitSignal = value; }
        [Inject]
        public IVisualEffectService VisualEffectService { set => _visualEffectService = value; }

        public void Initialize()
        {
            if (_jumperHitSignal != null)
            {
                _jumperHitSignal.Event += OnJumperHit;
            }
        }

        public void Dispose()
        {
            if (_jumperHitSignal != null)
            {
                _jumperHitSignal.Event -= OnJumperHit;
            }
            _jumperHitSignal = null;
        }

        public void OnJumperHit(PawnFacade pawn, Vector2 jumperPosition, float jumperRotation)
        {
            if (_jumperVisualEffect != null)
            {
                // The pawn's IsOwner flag is passed on to the service, and the pawn is read
                // without a null check.
                _visualEffectService.Play(_jumperVisualEffect, jumperPosition, Quaternion.Euler(0,0,jumperRotation), pawn.IsOwner);
            }
        }
    }
}
