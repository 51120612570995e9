/*
 * Drives the visible side of one networked projectile entity and is reused from a pool. SetEntity
 * binds a ProjectileEntity and subscribes to its bounce and explode callbacks. OnEntitySpawned
 * seeds the interpolator, places the transform, loads visual data and starts the moving sound.
 * Each PostGameTickSignal adds the entity's position and velocity as a frame, and LateUpdate draws
 * the interpolated frame and shows the body once it is far enough from its spawn point. Explosion,
 * despawn and destruction all end in Release, which hides the object through the TrailOff
 * coroutine. Initialize must run before any spawn because it creates the interpolator.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using NorviRio.Core;
using Source.Core.ZalbenexClientService;
using Source.Core.Audio;
using Source.Core.NeonService;
using Source.Core.Util;
using Source.Game.Data;
using Source.Game.UI.Gameplay;
using Source.Game.Util;
using Source.Game.VisualEffects;
using SBM;
using SBM.DependencyInjection;
using SBM.DependencyInjection.Factories;
using UnityEngine;

namespace Source.Game.Objects.Projectiles
{
	public sealed class ProjectileFacade : SBMBehaviour, IPoolable, NeonUnityClient.IEntityFacade, IInitialize, IDisposable
	{
		[InjectAttribute]
		public PawnStuckChangedSignal PawnStuckChangedSignal
		{
			set
			{
				_pawnStuckChangedSignal = value;
			}
		}

		[InjectAttribute]
		public IVisualEffectService VisualEffectService
		{
			set
			{
				_visualEffectService = value;
			}
		}

		[InjectAttribute]
		public IVisualDataService VisualDataService
		{
			set
			{
				_visualDataService = value;
			}
		}

		[InjectAttribute]
		public IAudioService AudioService
		{
			set
			{
				_audioService = value;
			}
		}

		[InjectAttribute]
		public INeonService NeonService
		{
			set
			{
				_neonService = value;
			}
		}

		[InjectAttribute]
		public LocalPawnHitSignal LocalPawnHitSignal
		{
			set
			{
				_localPlayerHitSignal = value;
			}
		}

		[InjectAttribute]
		public ProjectileDestroyedSignal ProjectileDestroyedSignal
		{
			set
			{
				_projectileDestroyedSignal = value;
			}
		}

		public ProjectileEntity ProjectileEntity
		{
			get
			{
				return _entity;
			}
		}

		public JetpackDeath JetpackDeath
		{
			get
			{
				return _jetpackDeath;
			}
		}

		/// <summary>
		/// Read only by Initialize, for the fixed timestep that frames are interpolated with; it
		/// must be injected before Initialize runs.
		/// </summary>
		[InjectAttribute]
		public IZalbenexClientService ZalbenexClientService { get; set; }

		/// <summary>
		/// Scales the weapon's raw radius by 1/64, so a raw value of 128 gives 2.0.
		/// </summary>
		internal float DamageRadius
		{
			get
			{
				return _damageRadius * 0.015625f;
			}
		}

		/// <summary>
		/// Scales the raw knockback by 1/64 and then by 4, which is the same as dividing by 16, so
		/// a raw 32 gives 2.0.
		/// </summary>
		internal float HitKnockback
		{
			get
			{
				return _hitKnockback * 0.015625f * 4.0f;
			}
		}

		[InjectAttribute]
		public PostGameTickSignal PostGameTickSignal { get; set; }

		public bool Active
		{
			get
			{
				return _active;
			}
		}

		/// <summary>
		/// Compared against the squared speed, so any speed below 1 leaves the last rotation in
		/// place instead of taking an angle from a near-zero vector.
		/// </summary>
		private const float MinVelocity = 1.0f;
		/// <summary>
		/// Distance from the spawn point that the body must travel before LateUpdate shows it
		/// again; fragments skip this check.
		/// </summary>
		private const float ShowAtDistance = 2.0f;
		/// <summary>
		/// Width that TrailOff gives every scaled trail while it fades out before deactivation.
		/// </summary>
		private const float DespawnTrailWidth = 0.0625f;
		private ProjectileEntity _entity;
		private Vector2 _cachedVector2;
		private Vector3 _cachedVector3;
		private bool _gotStuck;
		private PawnStuckChangedSignal _pawnStuckChangedSignal;
		/// <summary>
		/// Character this projectile is stuck to, kept so Release can fire the stuck signal again
		/// with false for that player.
		/// </summary>
		private CharacterEntity _stuckVictim;
		private ProjectileVisualData _visualData;
		private IVisualEffectService _visualEffectService;
		private bool _isOwner;
		private IVisualDataService _visualDataService;
		private INeonService _neonService;
		private IAudioService _audioService;
		private LocalPawnHitSignal _localPlayerHitSignal;
		private bool _active;
		private GameObject _gameObject;
		/// <summary>
		/// Counts are cached once in Awake, so later changes to the serialized lists are not seen
		/// by the loops that use them.
		/// </summary>
		private int _numRibbons;
		private int _numTrails;
		private int _numParticles;
		private float _currentTime;
		private Vector2 _spawnPosition;
		private float _animatorStartSpeed;
		/// <summary>
		/// Original start and end width of each trail renderer, in the same order as
		/// _trailRenderer; built only when _scaleTrail is set and used to undo the narrowing done
		/// by TrailOff.
		/// </summary>
		private List<SBM.Tuples.Tuple<float, float>> _trailStartWidths;
		private ProjectileDestroyedSignal _projectileDestroyedSignal;
		private float _damageRadius;
		private float _hitKnockback;
		private JetpackDeath _jetpackDeath;
		/// <summary>
		/// -1 means no moving sound is playing; any other value is the id returned by the audio
		/// service, so it can be stopped later.
		/// </summary>
		private int _playingAudioID = -1;
		private Interpolator<ProjectileFrame> _interpolator;
		[SerializeField]
		private Renderer _projectileRenderer;
		[SerializeField]
		private ParticleSystem _projectileParticleSystem;
		[SerializeField]
		private Animator _trailAnimator;
		[SerializeField]
		private bool _scaleTrail;
		[SerializeField]
		private List<RibbonTrial> _ribbonTrails;
		[SerializeField]
		private List<TrailRenderer> _trailRenderer;
		[SerializeField]
		private List<ParticleSystem> _particleSystems;
		[Header("Trails")]
		[SerializeField]
		private float _timeTilDespawn = 0.25f;

		/// <summary>
		/// One interpolation sample, holding simulation position and velocity; Lerp blends both
		/// fields linearly with the same t.
		/// </summary>
		private struct ProjectileFrame : IInterpolator<ProjectileFrame>
		{
			public Vector2D Pos;
			public Vector2D Velocity;

			public ProjectileFrame Lerp(ref ProjectileFrame lhs, ref ProjectileFrame rhs, ref float t)
			{
				return new ProjectileFrame
				{
					Pos = Vector2D.Lerp(lhs.Pos, rhs.Pos, t),
					Velocity = Vector2D.Lerp(lhs.Velocity, rhs.Velocity, t)
				};
			}
		}

		public event ProjectileFacadeExploded ProjectileFacadeExplodedEvent;

		/// <summary>
		/// Caches component counts, the original trail widths and the animator speed, so each reuse
		/// from the pool can restore the look the prefab started with.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();
			_gameObject = gameObject;

			if (_ribbonTrails != null)
			{
				_numRibbons = _ribbonTrails.Count;
			}

			if (_trailRenderer != null)
			{
				_numTrails = _trailRenderer.Count;

				if (_scaleTrail)
				{
					_trailStartWidths = new List<SBM.Tuples.Tuple<float, float>>();

					for (int i = 0; i < _numTrails; ++i)
					{
						TrailRenderer trailRenderer = _trailRenderer[i];
						SBM.Tuples.Tuple<float, float> tuple = new SBM.Tuples.Tuple<float, float>(trailRenderer.startWidth, trailRenderer.endWidth);
						_trailStartWidths.Add(tuple);
					}
				}
			}

			if (_particleSystems != null)
			{
				_numParticles = _particleSystems.Count;
			}

			if (_trailAnimator != null)
			{
				_animatorStartSpeed = _trailAnimator.speed;
			}

			_jetpackDeath = GetComponent<JetpackDeath>();
		}

		/// <summary>
		/// Missing injections are only logged, not thrown, so a facade with a missing service fails
		/// later, at the first call that uses it.
		/// </summary>
		public void Initialize()
		{
			if (_pawnStuckChangedSignal == null)
			{
				LogError("Pawn stuck signal not found! GameObject: {0}", name);
			}

			if (_visualDataService == null)
			{
				LogError("Visual data service not found! GameObject: {0}", name);
			}

			if (_visualEffectService == null)
			{
				LogError("Visual effect service not found! GameObject: {0}", name);
			}

			if (_audioService == null)
			{
				LogError("Audio service not found! GameObject: {0}", name);
			}

			if (_localPlayerHitSignal == null)
			{
				LogError("Local player hit signal not found! GameObject: {0}", name);
			}

			if (PostGameTickSignal != null)
			{
				PostGameTickSignal.Event += PostGameTick;
			}

			// Created here and not in Awake, because the timestep comes from an injected service.
			_interpolator = new Interpolator<ProjectileFrame>(ZalbenexClientService.Timestep);
		}

		public void Dispose()
		{
			if (PostGameTickSignal != null)
			{
				PostGameTickSignal.Event -= PostGameTick;
			}
		}

		/// <summary>
		/// Runs once per simulation tick, so frames reach the interpolator at the fixed step it was
		/// built with, while LateUpdate samples between them each rendered frame.
		/// </summary>
		private void PostGameTick(float dt)
		{
			if (_entity != null)
			{
				_interpolator.AppendFrame(new ProjectileFrame
				{
					Pos = _entity.Position,
					Velocity = _entity.Velocity
				});
			}
		}

		/// <summary>
		/// The guard on _entity stops a released facade that is still fading out from moving to
		/// stale interpolated positions.
		/// </summary>
		public void LateUpdate()
		{
			if (_entity != null && _transform != null)
			{
				ProjectileFrame result = _interpolator.Interpolate();
				_cachedVector3.x = result.Pos.X;
				_cachedVector3.y = result.Pos.Y;
				_transform.position = _cachedVector3;

				if (result.Velocity.SquareMagnitude >= MinVelocity)
				{
					_cachedVector2.x = result.Velocity.X;
					_cachedVector2.y = result.Velocity.Y;
					float radians = MathUtility.GetAngle(_cachedVector2);
					// Adds half a turn to the velocity angle before converting to degrees, so the
					// sprite's orientation follows the direction of travel.
					float degrees = MathUtility.ToDegrees(radians + Mathf.PI);

					_transform.localRotation = Quaternion.Euler(0.0f, 0.0f, degrees);
				}

				if (!_entity.Exploded)
				{
					// Does work only while the body or its particle emission is still hidden;
					// OnEntitySpawned hides the renderer and Release stops emission, so this is
					// where they come back.
					if ((_projectileRenderer != null && !_projectileRenderer.enabled) || (_projectileParticleSystem != null && !_projectileParticleSystem.emission.enabled))
					{
						// _spawnPosition is a Vector2, so only x and y count toward the distance.
						float distance = Vector2.Distance(_spawnPosition, _transform.position);

						if (distance >= ShowAtDistance || _entity.IsFragment)
						{
							if (_projectileRenderer != null)
							{
								_projectileRenderer.enabled = true;
							}

							if (_projectileParticleSystem != null)
							{
								ParticleSystem.EmissionModule emission = _projectileParticleSystem.emission;

								if (!emission.enabled)
								{
									emission.enabled = true;
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Runs Release first, so the entity is unregistered and its events are unsubscribed while
		/// the references are still set.
		/// </summary>
		protected override void OnDestroy()
		{
			base.OnDestroy();
			Release();

			if (_trailStartWidths != null)
			{
				_trailStartWidths.Clear();
			}

			_entity = null;
			_visualData = null;
			_visualEffectService = null;
			_pawnStuckChangedSignal = null;
			_localPlayerHitSignal = null;
			_gameObject = null;
			_trailStartWidths = null;
		}

		public void Create()
		{

		}

		/// <summary>
		/// Returns the facade to the pool. Handlers are removed before _entity is cleared so the
		/// old entity no longer calls into this object. An active object fades out through
		/// TrailOff; an inactive one cannot run a coroutine, so it is reset and deactivated at
		/// once.
		/// </summary>
		public void Release()
		{
			if (_entity != null)
			{
				_neonService.UnregisterFacade(_entity);
				_entity.OnClientProjectileExploded -= OnProjectileExploded;
				_entity.OnClientProjectileBounced -= OnProjectileBounced;
			}

			// Undoes the stuck signal fired in OnSnapshotReceived, so the victim's stuck state
			// does not stay on after this projectile is gone.
			if (_stuckVictim != null && _stuckVictim.Owner != null)
			{
				_pawnStuckChangedSignal.Fire(this, (int)_stuckVictim.Owner.PlayerID, false);
			}

			_stuckVictim = null;

			_entity = null;

			if (_projectileRenderer != null)
			{
				_projectileRenderer.enabled = false;
			}

			if (_projectileParticleSystem != null)
			{
				ParticleSystem.EmissionModule emission = _projectileParticleSystem.emission;
				emission.enabled = false;
			}

			if (gameObject.activeInHierarchy)
			{
				StartCoroutine(TrailOff());
			}
			else
			{
				gameObject.SetActive(false);
				_transform.position = Vector3.zero;
				_transform.rotation = Quaternion.identity;
				ClearTrails();
				_active = false;
			}

			if (_playingAudioID != -1)
			{
				_audioService.Stop(_playingAudioID);
			}

			_playingAudioID = -1;
			_gotStuck = false;
		}

		/// <summary>
		/// Puts the body on the projectile layer and every trail, ribbon and extra particle
		/// renderer on the trail layer, then orders each one by shader through the shared map.
		/// </summary>
		public void UpdateSortingOrder(Dictionary<string, int> map, ref int orderInLayer)
		{
			if (_projectileRenderer != null && _projectileRenderer.sharedMaterial != null)
			{
				Material sharedMaterial = _projectileRenderer.sharedMaterial;
				_projectileRenderer.sortingLayerID = SortingLayerNames.Projectiles;
				UpdateRendererSort(map, ref orderInLayer, _projectileRenderer, sharedMaterial);
			}

			if (_projectileParticleSystem != null)
			{
				ParticleSystemRenderer particleRenderer = _projectileParticleSystem.gameObject.GetComponent<ParticleSystemRenderer>();
				Material sharedMaterial = particleRenderer.sharedMaterial;
				particleRenderer.sortingLayerID = SortingLayerNames.Projectiles;
				UpdateRendererSort(map, ref orderInLayer, particleRenderer, sharedMaterial);
			}

			if (_ribbonTrails != null && _numRibbons > 0)
			{
				for (int i = 0; i < _numRibbons; ++i)
				{
					RibbonTrial ribbonTrial = _ribbonTrails[i];
					Renderer renderer = ribbonTrial.GetComponent<Renderer>();
					Material sharedMaterial = renderer.sharedMaterial;
					renderer.sortingLayerID = SortingLayerNames.ProjectileTrails;
					UpdateRendererSort(map, ref orderInLayer, renderer, sharedMaterial);
				}
			}

			if (_trailRenderer != null && _numTrails > 0)
			{
				for (int i = 0; i < _numTrails; ++i)
				{
					TrailRenderer trailRenderer = _trailRenderer[i];
					Renderer renderer = trailRenderer.GetComponent<Renderer>();
					Material sharedMaterial = renderer.sharedMaterial;
					renderer.sortingLayerID = SortingLayerNames.ProjectileTrails;
					UpdateRendererSort(map, ref orderInLayer, renderer, sharedMaterial);
				}
			}

			if (_particleSystems != null && _numParticles > 0)
			{
				for (int i = 0; i < _numParticles; ++i)
				{
					ParticleSystem particleSystem = _particleSystems[i];
					ParticleSystemRenderer particleRenderer = particleSystem.gameObject.GetComponent<ParticleSystemRenderer>();
					Material sharedMaterial = particleRenderer.sharedMaterial;
					particleRenderer.sortingLayerID = SortingLayerNames.ProjectileTrails;
					UpdateRendererSort(map, ref orderInLayer, particleRenderer, sharedMaterial);
				}
			}
		}

		/// <summary>
		/// Renderers with the same shader share one sorting order. With an empty map and
		/// orderInLayer at -100, a first shader gets -100 and moves the counter to -99; another
		/// renderer with that shader reuses -100, and a second shader gets -99.
		/// </summary>
		private void UpdateRendererSort(Dictionary<string, int> map, ref int orderInLayer, Renderer renderer, Material sharedMaterial)
		{
			int sortingMap;
			string shaderName = sharedMaterial.shader.name;

			if (map.TryGetValue(shaderName, out sortingMap))
			{
				renderer.sortingOrder = sortingMap;
			}
			else
			{
				renderer.sortingOrder = orderInLayer++;
				map.Add(shaderName, renderer.sortingOrder);
			}
		}

		/// <summary>
		/// Expects SetEntity and Initialize to have run already. An entity that has already
		/// exploded is released at once, so it is never shown.
		/// </summary>
		public void OnEntitySpawned()
		{
			if (_entity.Exploded)
			{
				Release();
				return;
			}

			// Init starts the interpolation from the entity's current state, so the first
			// LateUpdate does not blend from the last projectile that used this pooled object.
			_interpolator.Init(new ProjectileFrame
			{
				Pos = _entity.Position,
				Velocity = _entity.Velocity
			});

			_spawnPosition.x = _entity.Position.X;
			_spawnPosition.y = _entity.Position.Y;
			_transform.position = _spawnPosition;
			// Takes 90 degrees off the entity angle for the starting orientation; LateUpdate takes
			// over from the velocity once the speed reaches MinVelocity.
			_transform.localRotation = Quaternion.Euler(0.0f, 0.0f, _entity.Angle - 90.0f);
			_damageRadius = _entity.WeaponInfo.DamageRadius;
			_hitKnockback = _entity.WeaponInfo.HitKnockback;
			_visualData = _visualDataService.GetProjectile(_entity.VisualID);

			// The -1 check stops a second copy of the moving sound from starting when one is still
			// playing.
			if (_visualData != null && _visualData.MovingAudio != null && _playingAudioID == -1)
			{
				_playingAudioID = _audioService.Play(_visualData.MovingAudio, _transform, _isOwner);
			}

			_active = true;
			_gameObject.SetActive(true);

			// Clears trails after activation so no streak is drawn from the object's old pooled
			// position to its new spawn point.
			ClearTrails();

			if (_trailAnimator != null)
			{
				_trailAnimator.speed = _animatorStartSpeed;
			}

			// Restores the widths that TrailOff narrowed when this object was last released.
			if (_scaleTrail)
			{
				for (int i = 0; i < _numTrails; ++i)
				{
					SBM.Tuples.Tuple<float, float> startWidth = _trailStartWidths[i];
					TrailRenderer trailRenderer = _trailRenderer[i];
					trailRenderer.startWidth = startWidth.First;
					trailRenderer.endWidth = startWidth.Second;
				}
			}

			// Hidden until LateUpdate sees it has moved ShowAtDistance away, or at once for a
			// fragment.
			if (_projectileRenderer != null)
			{
				_projectileRenderer.enabled = false;
			}
		}

		/// <summary>
		/// Moves the facade to the reassigned entity's current position and restarts the moving
		/// sound if none is playing; the interpolator is not reseeded here.
		/// </summary>
		public void OnPostReassignedProjectile()
		{
			if (_entity == null || _entity.Exploded)
			{
				Release();
				return;
			}

			_spawnPosition.x = _entity.Position.X;
			_spawnPosition.y = _entity.Position.Y;
			_transform.position = _spawnPosition;
			_transform.localRotation = Quaternion.Euler(0.0f, 0.0f, _entity.Angle - 90.0f);

			if (_visualData != null && _visualData.MovingAudio != null && _playingAudioID == -1)
			{
				_playingAudioID = _audioService.Play(_visualData.MovingAudio, _transform, _isOwner);
			}
		}

		public void OnEntityDespawned()
		{
			Release();
		}

		public void OnPreSnapshotReceived(Neon.Core.IO.ISerializable prevState, Neon.Core.IO.ISerializable newState)
		{

		}

		/// <summary>
		/// Stuck handling happens once per projectile: _gotStuck latches as soon as a character is
		/// the stuck entity, even if no effect or signal follows.
		/// </summary>
		public void OnSnapshotReceived()
		{
			if (!_gotStuck && _entity != null)
			{
				if (_entity.StuckEntity != null && _entity.StuckEntity is CharacterEntity)
				{
					_gotStuck = true;
					CharacterEntity characterHit = _entity.StuckEntity as CharacterEntity;
					bool isLocalPlayer = characterHit.IsOwner;
					// True only for a different owner on the same team; a projectile stuck to its
					// own owner counts as not the same team.
					bool sameTeam = _entity.Owner != characterHit.Owner && _entity.Owner.CompareTeam(characterHit.Owner);
					// Effects and the signal are limited to hits that involve the local player,
					// either as the victim or as the shooter.
					bool hitByLocal = characterHit.IsOwner || _entity.Owner.IsOwner;

					if (!sameTeam && hitByLocal)
					{
						PlayStuckEffect(isLocalPlayer);
						_pawnStuckChangedSignal.Fire(this, (int)characterHit.Owner.PlayerID, true);
						_stuckVictim = characterHit;
					}
				}
			}
		}

		/// <summary>
		/// Unsubscribes the previous entity first so a reused facade does not get callbacks from
		/// two entities. A value that is not a ProjectileEntity leaves _entity null, and the next
		/// line then throws.
		/// </summary>
		public void SetEntity(Neon.Core.Entities.INetworkedEntity entity)
		{
			if (_entity != null)
			{
				_entity.OnClientProjectileBounced -= OnProjectileBounced;
				_entity.OnClientProjectileExploded -= OnProjectileExploded;
			}

			_entity = entity as ProjectileEntity;
			_isOwner = _entity.Owner.IsOwner;
			_entity.OnClientProjectileExploded += OnProjectileExploded;
			_entity.OnClientProjectileBounced += OnProjectileBounced;
		}

		/// <summary>
		/// Exact type match, so subclasses of ProjectileEntity are not accepted.
		/// </summary>
		public bool SupportsEntityType(Type entityType)
		{
			return entityType == typeof(ProjectileEntity);
		}

		/// <summary>
		/// Snaps the transform to the reported hit point before Explode, so the collision effect
		/// plays there rather than at the interpolated position.
		/// </summary>
		internal void PlayerHit(Vector2D pos, Vector2D normal)
		{
			_cachedVector3.x = pos.X;
			_cachedVector3.y = pos.Y;
			_cachedVector2.x = normal.X;
			_cachedVector2.y = normal.Y;
			_transform.position = _cachedVector3;
			Explode(ProjectileExplodeCause.HitDamageable, _cachedVector2);
		}

		/// <summary>
		/// Stops the moving sound, fires the destroyed signal, plays the effect for the cause,
		/// raises ProjectileFacadeExplodedEvent and then releases. The event runs before Release so
		/// handlers still see the bound entity.
		/// </summary>
		private void Explode(ProjectileExplodeCause cause, Vector2 hitNormal)
		{
			if (_playingAudioID != -1)
			{
				_audioService.Stop(_playingAudioID);
			}

			_playingAudioID = -1;
			_projectileDestroyedSignal.Fire(this);

			if (_visualData != null)
			{
				// Turns the effect so its up axis lines up with the hit normal.
				Quaternion lookAt = Quaternion.FromToRotation(Vector3.up, hitNormal);

				switch (cause)
				{
					case ProjectileExplodeCause.HitStaticGeo:
					case ProjectileExplodeCause.HitDamageable:
					case ProjectileExplodeCause.StickyExploded:
						_visualEffectService.Play(_visualData.CollisionExplosion, _transform.position, lookAt, _isOwner);
						break;
					// A mid-air expiry has no surface normal, so the effect uses the projectile's
					// own rotation.
					case ProjectileExplodeCause.Expired:
						_visualEffectService.Play(_visualData.MidAirExplosion, _transform.position, _transform.rotation, _isOwner);
						break;
					case ProjectileExplodeCause.Despawn:
						break;
					default:
						_logger.LogError("Unsupported ProjectileExplodeCause: " + cause);
						break;
				}
			}

			if (ProjectileFacadeExplodedEvent != null)
			{
				ProjectileFacadeExplodedEvent(this);
			}

			Release();
		}

		private void PlayBounceEffect(Vector2 bounceNormal)
		{
			Quaternion lookAt = Quaternion.FromToRotation(Vector3.up, bounceNormal);

			if (_visualData != null && _visualData.Bounce != null)
			{
				_visualEffectService.Play(_visualData.Bounce, _transform.position, lookAt, _isOwner);
			}
		}

		/// <summary>
		/// The local player variant is used only when it exists; otherwise a local victim gets the
		/// general stuck effect too.
		/// </summary>
		private void PlayStuckEffect(bool islocalPlayer)
		{
			if (islocalPlayer && _visualData.StuckEffectLocalPlayer != null)
			{
				_visualEffectService.Play(_visualData.StuckEffectLocalPlayer, _transform.position, _transform.rotation, _isOwner);
			}
			else if (_visualData.StuckEffect != null)
			{
				_visualEffectService.Play(_visualData.StuckEffect, _transform.position, _transform.rotation, _isOwner);
			}
		}

		private void ClearTrails()
		{
			if (_ribbonTrails != null && _numRibbons > 0)
			{
				for (int i = 0; i < _numRibbons; ++i)
				{
					RibbonTrial ribbonTrial = _ribbonTrails[i];
					ribbonTrial.Clear();
				}
			}

			if (_trailRenderer != null && _numTrails > 0)
			{
				for (int i = 0; i < _numTrails; ++i)
				{
					TrailRenderer trailRenderer = _trailRenderer[i];
					trailRenderer.Clear();
				}
			}

			if (_particleSystems != null && _numParticles > 0)
			{
				for (int i = 0; i < _numParticles; ++i)
				{
					ParticleSystem particleSystem = _particleSystems[i];
					particleSystem.Clear();
				}
			}
		}

		/// <summary>
		/// Freezes the trail animator, narrows scaled trails, waits until _timeTilDespawn seconds
		/// of frame time have passed (about 16 frames at 60 fps for the 0.25 default), then resets
		/// and deactivates the object.
		/// </summary>
		private IEnumerator TrailOff()
		{
			_currentTime = 0.0f;

			if (_trailAnimator != null)
			{
				_trailAnimator.speed = 0.0f;
			}

			if (_scaleTrail)
			{
				for (int i = 0; i < _numTrails; ++i)
				{
					TrailRenderer trailRenderer = _trailRenderer[i];
					trailRenderer.startWidth = DespawnTrailWidth;
					trailRenderer.endWidth = DespawnTrailWidth;
				}
			}

			while (_currentTime <= _timeTilDespawn)
			{
				yield return null;
				_currentTime += Time.deltaTime;
			}

			// Turns the body renderer back on before deactivation; OnEntitySpawned hides it again
			// on the next use.
			if (_projectileRenderer != null)
			{
				_projectileRenderer.enabled = true;
			}

			_transform.localPosition = Vector3.zero;
			_transform.localRotation = Quaternion.identity;

			ClearTrails();

			_gameObject.SetActive(false);
			_active = false;
		}

		/// <summary>
		/// Hides only the body and its emission; the entity binding, trails and sound stay as they
		/// are.
		/// </summary>
		public void DisableProjectile()
		{
			if (_projectileRenderer != null)
			{
				_projectileRenderer.enabled = false;
			}

			if (_projectileParticleSystem != null)
			{
				ParticleSystem.EmissionModule emission = _projectileParticleSystem.emission;
				emission.enabled = false;
			}
		}

		private void OnProjectileBounced(Vector2D bounceNormal)
		{
			_cachedVector2.x = bounceNormal.X;
			_cachedVector2.y = bounceNormal.Y;
			PlayBounceEffect(_cachedVector2);
		}

		/// <summary>
		/// Takes the entity's simulation position rather than the interpolated one, so the
		/// explosion appears where the entity actually exploded.
		/// </summary>
		private void OnProjectileExploded(ProjectileExplodeCause cause, Vector2D hitNormal)
		{
			if (_entity != null)
			{
				_cachedVector3.x = _entity.Position.X;
				_cachedVector3.y = _entity.Position.Y;

				if (_transform != null)
				{
					_transform.position = _cachedVector3;
				}

				_cachedVector2.x = hitNormal.X;
				_cachedVector2.y = hitNormal.Y;
				Explode(cause, _cachedVector2);
			}
		}
	}
}
