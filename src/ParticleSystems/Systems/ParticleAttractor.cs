using System.Collections.Generic;
using SBM.DependencyInjection;
using SBM.DependencyInjection.Factories;
using UnityEngine;

public delegate void InitialParticleDeath(ParticleAttractor attractor);

public delegate void ParticleAttractorComplete(ParticleAttractor attractor);

/// <summary>
/// A fountain of reward particles (coins, paragon, XP) that fly from a source to a destination, such as the
/// currency meter. Each arrival fires ParticleLifetimeCompleteSignal with the fountain's type; the first arrival
/// raises InitialParticleDeathEvent (the moment to refresh the meter), and when the last one has arrived the
/// fountain raises ParticleAttractorCompleteEvent and returns to its pool.
/// </summary>
public class ParticleAttractor : MonoPoolable
{
    public enum ParticleType
    {
        Coin,
        Gold,
        Paragon,
        Xp,
        XPBonus,
    }

    [SerializeField] private ParticleSystem _particleSystem;
    [SerializeField] private int _maxParticles = 30;
    [SerializeField] private float _emissionDuration = 0.5f;
    [SerializeField] private float _travelTime = 0.75f;

    [Inject] private ParticleLifetimeCompleteSignal ParticleLifetimeCompleteSignal { get; set; }

    public event InitialParticleDeath InitialParticleDeathEvent;
    public event ParticleAttractorComplete ParticleAttractorCompleteEvent;

    private readonly List<float> _particleAges = new List<float>();
    private ParticleType _particleType;
    private Vector3 _destination;
    private int _particlesToEmit;
    private float _emissionInterval;
    private float _emissionTimer;
    private bool _running;
    private bool _initialDeathFired;

    /// <summary>
    /// Starts emitting up to <paramref name="emissionRate"/> particles (at most the serialized maximum) at
    /// <paramref name="sourcePos"/>, each arriving at <paramref name="destPosition"/> after the travel time
    /// (the flight is timed here; each particle is handed to the particle system with the velocity that takes it there in
    /// that time, and drawing it is the particle system's part).
    /// </summary>
    public void StartCoinFountain(Vector3 sourcePos, Vector3 destPosition, int emissionRate, ParticleType particleType)
    {
        _particleType = particleType;
        _destination = destPosition;
        _particleAges.Clear();
        _particlesToEmit = Mathf.Clamp(emissionRate, 1, Mathf.Max(1, _maxParticles));
        _emissionInterval = _emissionDuration / _particlesToEmit;
        _emissionTimer = 0.0f;
        _initialDeathFired = false;
        _running = true;

        transform.position = sourcePos;

        if (_particleSystem != null)
        {
            _particleSystem.Play();
        }
    }

    /// <summary>
    /// Stops emitting and drops the particles in flight.
    /// </summary>
    public void StopCoinFountain()
    {
        _particlesToEmit = 0;
        _particleAges.Clear();
        _running = false;

        if (_particleSystem != null)
        {
            _particleSystem.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        }
    }

    /// <summary>
    /// Raises InitialParticleDeathEvent, once per fountain.
    /// </summary>
    public void FireInitialParticleDeathEvent()
    {
        if (_initialDeathFired)
        {
            return;
        }

        _initialDeathFired = true;
        InitialParticleDeathEvent?.Invoke(this);
    }

    /// <summary>
    /// Emits <paramref name="count"/> particles at once from where the attractor is.
    /// </summary>
    public void Explode(int count)
    {
        if (!_running)
        {
            _initialDeathFired = false;
            _running = true;
        }

        for (int i = 0; i < count; i++)
        {
            EmitParticle();
        }
    }

    public override void Release()
    {
        StopCoinFountain();
        InitialParticleDeathEvent = null;
        ParticleAttractorCompleteEvent = null;
        base.Release();
    }

    private void Update()
    {
        if (!_running)
        {
            return;
        }

        float deltaTime = Time.deltaTime;

        if (_particlesToEmit > 0)
        {
            _emissionTimer -= deltaTime;

            while (_particlesToEmit > 0 && _emissionTimer <= 0.0f)
            {
                EmitParticle();
                _particlesToEmit--;
                _emissionTimer += _emissionInterval;
            }
        }

        for (int i = _particleAges.Count - 1; i >= 0; i--)
        {
            _particleAges[i] += deltaTime;

            if (_particleAges[i] >= _travelTime)
            {
                _particleAges.RemoveAt(i);
                OnParticleArrived();
            }
        }

        if (_running && _particlesToEmit == 0 && _particleAges.Count == 0)
        {
            _running = false;
            ParticleAttractorCompleteEvent?.Invoke(this);
            Release();
        }
    }

    private void EmitParticle()
    {
        _particleAges.Add(0.0f);

        if (_particleSystem != null)
        {
            _particleSystem.Emit(new ParticleSystem.EmitParams { velocity = (_destination - transform.position) / _travelTime }, 1);
        }
    }

    private void OnParticleArrived()
    {
        ParticleLifetimeCompleteSignal?.Fire(_particleType);
        FireInitialParticleDeathEvent();
    }
}
