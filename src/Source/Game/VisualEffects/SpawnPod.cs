/*
 * Runs a pooled spawn-pod sequence. Spawn starts an animator clip and a coroutine that raises the
 * pod into place while fading it in and bursts a particle system at the landing point. The
 * coroutine then raises SpawnAnimationComplete, waits half a second, lowers the pod back and
 * raises DespawnAnimationComplete with the pod itself. Both halves share the injected position and
 * alpha tweeners, which are advanced by hand once per frame, and _presenting blocks a second Spawn
 * until the sequence ends.
 */
using System.Collections;
using SBM.DependencyInjection;
using SBM.DependencyInjection.Factories;
using Source.Core.Tweens;
using Source.Core.Util;
using UnityEngine;

namespace Source.Game.VisualEffects
{
	public sealed class SpawnPod : MonoPoolable
	{
		public event SpawnAnimationCompleteHandler
			SpawnAnimationComplete;
	
		private const float HeightOffSet = 15f;
		/// <summary>
		/// Distance of the rise: 0.75 * 1.75 = 1.3125 units below the target.
		/// </summary>
		private const float StartPositionOffSet = 0.75f * 1.75f;

		[SerializeField]
		private Animator _animator;

		[SerializeField]
		private SpriteRenderer _spriteRenderer;

		[SerializeField]
		private ParticleSystem _particleSystem;

		private ITween<Vector2>
			_positionTweener;

		private ITween<float>
			_alphaTweener;
	
		private bool
			_presenting;

		private WaitForSeconds _despawnDelay;
	
		[Inject]
		public ITween<Vector2> PositionTweener { get { return _positionTweener; } set { _positionTweener = value; } }
		
		[Inject]
		public ITween<float> AlphaTweener { get { return _alphaTweener; } set { _alphaTweener = value; } }

		private const float RoutineDuration = 1.5f;

		protected override void Awake()
		{
			base.Awake();
			
			// Created once and reused on every run, so no new wait object is allocated each time.
			_despawnDelay = new WaitForSeconds(seconds: 0.5f);
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			
			_positionTweener = null;
			
			_alphaTweener = null;

			_despawnDelay = null;
		}

		public void Spawn(Vector2 position, Vector2 normal)
		{
			// Spawn is ignored while a sequence runs, since both halves use the single pair of
			// tweeners.
			if (_presenting.Equals(obj: false))
			{
				_presenting = true;
			
				if (_animator != null)
				{
					_animator.Play("SpawnPodAnimation");
				}
			
				StartCoroutine(SpawnRoutine(position: position, normal: normal));
			}
		}

		public event DespawnAnimationComplete 
			DespawnAnimationComplete;
		
		private IEnumerator SpawnRoutine(Vector2 position, Vector2 normal)
		{
			_presenting = true;

			// Without both tweeners, the whole sequence is skipped, including both events, and
			// _presenting is simply reset.
			if (_alphaTweener != null && _positionTweener != null)
			{
				Vector2 startPosition = position - new Vector2(x: 0f, y: StartPositionOffSet);

				_positionTweener.Start(from: startPosition,
				                       to: position,
				                       type: Source.Core.Tweens.EasingTypes.CubicIn,
				                       duration: RoutineDuration);
				
				_alphaTweener.Start(from: 0f,
				                    to: 1f,
				                    type: Source.Core.Tweens.EasingTypes.LinearIn,
				                    duration: RoutineDuration);

				// Turns the surface normal into a z rotation: atan2 in degrees minus 112.5, so a
				// normal of (0, 1) gives 90 - 90 - 22.5 = -22.5 degrees.
				float angle = MathUtility.Atan2(y: normal.y, x: normal.x) * Mathf.Rad2Deg - 90f - 22.5f;

				var rotationVector = new Vector3(x: 0, 
				                                 y: 0, 
				                                 z: angle);
				
				if (_particleSystem != null)
				{
					_particleSystem.transform.position = position;

					_particleSystem.transform.localEulerAngles = rotationVector;
					
					_particleSystem.Play();
					
					// Detached after playing, with its world position kept, so the burst stays
					// where the pod landed instead of following the pod's later movement.
					_particleSystem.transform.SetParent(parent: null, worldPositionStays: true);
				}

				transform.localEulerAngles = rotationVector;
				
				// The tweeners are stepped here, once per frame; the loop ends when the position
				// tween leaves the Running state.
				while (_positionTweener.State.Equals(obj: TweenState.Running).Equals(obj: true))
				{
					_positionTweener.Update();
					_alphaTweener.Update();

					transform.position = _positionTweener.Value;

					Color currentColor = _spriteRenderer.color;

					currentColor.a = _alphaTweener.Value;

					_spriteRenderer.color = currentColor;
				
					yield return null;
				}

				SpawnAnimationCompleteHandler spawnAnimationComplete = SpawnAnimationComplete;

				if (spawnAnimationComplete != null)
				{
					spawnAnimationComplete();
				}

				_alphaTweener.Stop();

				_positionTweener.Stop();

				if (_despawnDelay != null)
				{
					yield return _despawnDelay;
				}

				// StopEmitting lets particles that are already alive finish instead of clearing
				// them.
				if (_particleSystem != null)
				{
					_particleSystem.Stop(withChildren: false, stopBehavior: ParticleSystemStopBehavior.StopEmitting);
				}
				
				// Reverses the rise, from the target back to the start point 1.3125 units lower,
				// over the same 1.5 seconds.
				_positionTweener.Start(from: position,
				                       to: startPosition,
				                       type: Source.Core.Tweens.EasingTypes.CubicIn,
				                       duration: RoutineDuration);
				
				_alphaTweener.Start(from: 1f,
				                    to: 0f,
				                    type: Source.Core.Tweens.EasingTypes.CubicInOut,
				                    duration: RoutineDuration);
				
				while (_positionTweener.State.Equals(obj: TweenState.Running).Equals(obj: true))
				{
					_positionTweener.Update();

					transform.position = _positionTweener.Value;

					yield return null;
				}
				
				// Hands the pod itself to listeners once the return movement has finished.
				if (DespawnAnimationComplete != null)
				{
					DespawnAnimationComplete(instance: this);
				}
			}

			_presenting = false;
		}
	}
}
