using Neon.Core.Entities;
using SBM;
using UnityEngine;

/// <summary>
/// Serves as a root for all pickup visuals.
/// </summary>
public class PickupVisualController : SBMBehaviour
{
    private bool _waitingToSpawn;
    private bool _waitingToDespawn;

    private float _spawnTime;
    private float _despawnTime;

    /// <summary>
    /// Usually the pickup is waiting a bit to start, so the particles are placed on a different game object.
    /// </summary>
    private GameObject _spawnParticleGameObject;

    /// <summary>
    /// Usually the pickup is waiting a bit before being destroyed, so the particles are placed on a different game object.
    /// </summary>
    private GameObject _despawnParticleGameObject;
    
    /// <summary>
    /// Visual active state of when the pickup is active.
    /// </summary>
    [SerializeField] private GameObject _pickupActive;

    /// <summary>
    /// Spawn particle system.
    /// </summary>
    [SerializeField] private ParticleSystem _spawnParticles;

    /// <summary>
    /// Despawn particle system.
    /// </summary>
    [SerializeField] private ParticleSystem _despawnParticles;
    
    /// <summary>
    /// In flight time for pickups between they are spawned out of the box, and into the play field.
    /// </summary>
    [SerializeField] private float _spawnDelay = 1f;

    /// <summary>
    /// Despawning time between they get sucked back into the box, the time before the box is destroyed.
    /// </summary>
    [SerializeField] private float _despawnDelay = 2f;

    /// <summary>
    /// Plays the effect for a pickup spawning.
    /// </summary>
    /// <param name="immediate">True when the effect should play immediately, false when should have a delay.</param>
    public void PlaySpawnEffect(bool immediate)
    {
        if (immediate)
        {
            _pickupActive.SetActive(true);
            _spawnParticleGameObject.SetActive(false);
        }
        else
        {
            _pickupActive.SetActive(false);

            _spawnParticleGameObject.SetActive(true);
            _spawnParticles.Play();

            _waitingToSpawn = true;
            _waitingToDespawn = false;

            _spawnTime = Time.time + _spawnDelay;
        }
    }

    /// <summary>
    /// Plays the effect for a pickup despawning.
    /// </summary>
    public void PlayDespawnEffect()
    {
        _transform.parent = null;

        _pickupActive.SetActive(false);
        _spawnParticleGameObject.SetActive(false);

        _despawnParticleGameObject.SetActive(true);
        _despawnParticles.Play();

        _waitingToSpawn = false;
        _waitingToDespawn = true;

        _despawnTime = Time.time + _despawnDelay;
    }

    #region SYBEVAN 

    /// <inheritdoc />
    protected override void Awake()
    {
        base.Awake();
        _spawnParticleGameObject = _spawnParticles.gameObject;
        _despawnParticleGameObject = _despawnParticles.gameObject;
    }

    private void Update()
    {
        // If needing spawn, check if waiting time is complete
        if (_waitingToSpawn)
        {
            if (Time.time >= _spawnTime)
            {
                _pickupActive.SetActive(true);
                _waitingToSpawn = false;
            }
        }
        // Otherwise if waiting to be destroyed, awaiting the time to destroy.
        else if (_waitingToDespawn && Time.time >= _despawnTime)
        {
            Destroy(gameObject);
        }
    }

    #endregion
}
