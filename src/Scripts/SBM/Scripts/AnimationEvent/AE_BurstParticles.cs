/*
 * Animation-event handler that emits a burst of particles from one effects group at that group's
 * location. It also plays an optional sound at this object's position. Initialize supplies the
 * audio service and the local-player flag; until it is called, no sound plays.
 */
using Source.Core.Audio;

using UnityEngine;

public class AE_BurstParticles : MonoBehaviour
{
    [System.Serializable]
    public struct EffectsGroup
    {
        public ParticleSystem particleSystem;
        public Transform Location;
    }

    private IAudioService _audioService;
    private bool _isLocalPlayer;

    [SerializeField]
    private AudioEvent _audio;

    [SerializeField]
    private EffectsGroup[] _effectsGroups;

    public void Initialize(IAudioService audioService, bool isLocalPlayer)
    {
        _audioService = audioService;
        _isLocalPlayer = isLocalPlayer;
    }

    public void BurstParticles(AnimationEvent args)
    {
        if (!enabled)
            return;

        ParticleSystem.EmitParams p = new ParticleSystem.EmitParams();
        // The event's intParameter must be a valid index into _effectsGroups.
        p.position = _effectsGroups[args.intParameter].Location.position;

        // floatParameter is truncated to a particle count, so 3.9 emits 3.
        _effectsGroups[args.intParameter].particleSystem.Emit(p, (int)args.floatParameter);

        if(_audioService != null && _audio != null)
        {
            _audioService.Play(_audio, transform.position, _isLocalPlayer);
        }
    }
}
