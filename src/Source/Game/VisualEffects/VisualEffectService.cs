/*
 * Loads visual effect data from an asset bundle and plays effects by ID or by data object, reusing
 * one pooled VisualEffect instance per data object. LoadVisualEffects fills and sorts the data
 * list through the OnAssetLoaded callback, which raises AssetsLoaded. The Play overloads resolve
 * the data, find or spawn an instance, place and play it, and start its audio event. Instances
 * stay in _spawnedEffects for reuse until UnloadAssets returns them to the factory, which happens
 * on Dispose and when the gameplay scene is left.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using SBM.DependencyInjection.Factories;
using SBM.Logging;
using Source.Core.Audio;
using Source.Core.AssetBundleServices;
using Source.Core.ResourceServices;
using Source.Core.Scenes;
using Source.Game.Data;
using UnityEngine;

namespace Source.Game.VisualEffects
{
	public sealed class VisualEffectService : IVisualEffectService
	{
		private ISBMLog
			_logger;
		
		private IAudioService
			_audioService;
		
		/// <summary>
		/// Effect data sorted by ID after each load; FindVisualEffect searches it.
		/// </summary>
		private List<IVisualEffectData>
			_loadedEffectsData;

		/// <summary>
		/// Instances already created, looked up by their data object, so repeated plays of the same
		/// data reuse one instance.
		/// </summary>
		private List<IVisualEffect>
			_spawnedEffects;

		private IFactory<VisualEffect> _visualEffectFactory;
		
		private ISceneLoader
			_sceneLoader;

		private IResourceService 
			_resourceService;
		
		public event VisualEffectAssetsLoadedHandler 
			AssetsLoaded;

		public VisualEffectService(ISBMLog logger, 
		                           IResourceService resourceService, 
		                           IAudioService audioService,
		                           IFactory<VisualEffect> visualEffectsFactory,
		                           ISceneLoader sceneLoader)
		{
			_logger = logger;

			_loadedEffectsData = new List<IVisualEffectData>();
			_spawnedEffects = new List<IVisualEffect>();

			_sceneLoader = sceneLoader;
			
			_audioService = audioService;
			_visualEffectFactory = visualEffectsFactory;
			_resourceService = resourceService;

			if (_audioService == null)
			{
				_logger.LogError(message: "Audio service is not injected!");
			}

			if (_visualEffectFactory == null)
			{
				_logger.LogError(message: "Unable to obtain visual effect factory!");
			}
			
			if (_resourceService == null)
			{
				_logger.LogError(message: "Resource service not found!");
			}

			if (_sceneLoader != null)
			{
				// Subscribed here and removed in Dispose, so leaving gameplay unloads the effects
				// without another call.
				_sceneLoader.SceneChanged += OnSceneChanged;
			}
			else
			{
				_logger.LogError(message: "Scene loader not found!");
			}
		}

		public ReadOnlyCollection<IVisualEffectData> Effects
		{
			get
			{
				// Read-only wrapper over the live list, so later loads show through it; it is null
				// after Dispose.
				return _loadedEffectsData != null ? _loadedEffectsData.AsReadOnly() : null;
			}
		}

		public void Dispose()
		{
			// Runs before the factory is cleared, so the spawned instances are despawned first.
			UnloadAssets();

			if (_sceneLoader != null)
			{
				_sceneLoader.SceneChanged -= OnSceneChanged;
			}

			if (_visualEffectFactory != null)
			{
				_visualEffectFactory.Clear();
			}

			_audioService = null;
			_spawnedEffects = null;
			_loadedEffectsData = null;
			_sceneLoader = null;
			_visualEffectFactory = null;
		}

		public void UnloadAssets()
		{
			if (_loadedEffectsData != null && _loadedEffectsData.Count > 0)
			{
				_loadedEffectsData.Clear();
			}
			
			if (_visualEffectFactory != null && 
			    _spawnedEffects != null && 
			    _spawnedEffects.Count > 0)
			{
				for (var i = 0; i < _spawnedEffects.Count; ++i)
				{
					IVisualEffect visualEffect = _spawnedEffects[index: i];
					
					// Instances are despawned as VisualEffect; an IVisualEffect of another type
					// would be passed as null.
					_visualEffectFactory.Despawn(value: visualEffect as VisualEffect);
				}
				
				_spawnedEffects.Clear();
			}
		}

		public void Load(IVisualEffectData visualEffect)
		{
			// Creates and configures an instance ahead of time without playing it, so the first
			// Play of this data skips that setup; if an instance exists already, nothing happens.
			IVisualEffect visualEffectInstance = FindCreatedVisualEffect(effect: visualEffect);

			if (visualEffectInstance == null)
			{
				visualEffectInstance = _visualEffectFactory.Spawn();

				visualEffectInstance.Configure(effect: visualEffect);

				if (_spawnedEffects != null && _spawnedEffects.Contains(item: visualEffectInstance) == false)
				{
					_spawnedEffects.Add(item: visualEffectInstance);
				}
			}
		}

		public void LoadVisualEffects()
		{
			if (_resourceService != null)
			{
				// The results arrive through OnAssetLoaded; calling this again appends the assets
				// again, since nothing removes duplicates.
				_resourceService.GetAllAssets<VisualEffectData>(assetBundleName: AssetBundleUtility.GetAssetBundleName(type: AssetBundleType.data, asset: string.Empty), 
				                                                onAssetLoaded: OnAssetLoaded);
			}
		}

		public int Play(int visualEffectID, Vector3 localPosition, bool isLocalPlayer = false)
		{
			// An unknown ID gives null data, and the overload below then returns -1 without
			// playing.
			IVisualEffectData visualEffect = FindVisualEffect(visualEffectID: visualEffectID);

			return Play(visualEffect: visualEffect, localPosition: localPosition, isLocalPlayer: isLocalPlayer);
		}

		public int Play(IVisualEffectData visualEffect, Vector3 localPosition, bool isLocalPlayer = false)
		{
			return Play(visualEffect: visualEffect, localPosition: localPosition, rotation: Quaternion.identity, isLocalPlayer: isLocalPlayer);
		}

		public int Play(IVisualEffectData visualEffect, Vector3 localPosition, Quaternion rotation, bool isLocalPlayer = false)
		{
			var hash = -1;

			if (visualEffect != null)
			{
				// Playing the same data again before it finishes restarts the one instance: the
				// second call moves the container to the new position, emits again and restarts
				// the timing from that call.
				IVisualEffect playingEffect = FindOrCreateEffect(effect: visualEffect);
				
				// Passing no transform to follow detaches the instance, so localPosition acts as a
				// world position, and the audio plays at that position.
				hash = Play(playingEffect: playingEffect, 
				            transformToFollow: null,
				            localPosition: localPosition, 
				            localRotation: rotation,
				            isLocalPlayer: isLocalPlayer);
			}

			return hash;
		}

		private int Play(IVisualEffect playingEffect, Transform transformToFollow, Vector3 localPosition, Quaternion localRotation, bool isLocalPlayer = false)
		{
			var hash = -1;
			
			if (_spawnedEffects != null &&
				playingEffect != null && 
				playingEffect.Effect != null &&
			    playingEffect.Transform != null)
			{
				playingEffect.Transform.SetParent(p: transformToFollow);

				hash = playingEffect.Play(position: localPosition, rotation: localRotation);
				
				// Newly spawned instances from FindOrCreateEffect are recorded here, which is what
				// lets the next play find them.
				if (_spawnedEffects != null && _spawnedEffects.Contains(item: playingEffect).Equals(obj: false))
				{
					_spawnedEffects.Add(item: playingEffect);
				}
						
				if (_audioService != null)
				{
					if (transformToFollow != null)
					{
						_audioService.Play(audioEvent: playingEffect.Effect.AudioEvent, 
						                   parent: transformToFollow,
						                   isLocalPlayer: isLocalPlayer);
					}
					else
					{
						_audioService.Play(audioEvent: playingEffect.Effect.AudioEvent,
						                   position: localPosition,
						                   isLocalPlayer: isLocalPlayer);
					}
				}
			}
			
			return hash;
		}

		private IVisualEffect FindOrCreateEffect(IVisualEffectData effect)
		{
			IVisualEffect visualEffect = FindCreatedVisualEffect(effect: effect);
			
			if (visualEffect == null)
			{
			    visualEffect = _visualEffectFactory.Spawn();

			    visualEffect.Configure(effect: effect);
			}
			
			return visualEffect;
		}

		private IVisualEffectData FindVisualEffect(int visualEffectID)
		{
			IVisualEffectData visualEffectData = null;

			if (_loadedEffectsData != null && _loadedEffectsData.Count > 0)
			{
				// Linear search: the first entry with the ID wins, and null means none matched.
				for (int numberOfEffects = _loadedEffectsData.Count, i = 0; i < numberOfEffects; ++i)
				{
					IVisualEffectData effect = _loadedEffectsData[index: i];

					if (effect != null && effect.ID.Equals(obj: visualEffectID))
					{
						visualEffectData = effect;

						break;
					}
				}
			}
			
			return visualEffectData;
		}
		private IVisualEffect FindCreatedVisualEffect(IVisualEffectData effect)
		{
			IVisualEffect createdEffect = null;

			if (_spawnedEffects != null && _spawnedEffects.Count > 0)
			{
				for (int numberOfEffects = _spawnedEffects.Count, i = 0; i < numberOfEffects; ++i)
				{
					IVisualEffect visualEffect = _spawnedEffects[index: i];

					// Matches by reference, not by ID, so two distinct data objects with equal IDs
					// get separate instances.
					if (visualEffect != null && ReferenceEquals(objA: visualEffect.Effect, objB: effect))
					{
						createdEffect = visualEffect;

						break;
					}
				}
			}
			
			return createdEffect;
		}
		
		private void OnAssetLoaded(VisualEffectData[] effects)
		{
			if (effects != null && effects.Length > 0 && _loadedEffectsData != null)
			{
				for (var i = 0; i < effects.Length; ++i)
				{
					VisualEffectData visualEffect = effects[i];
							
					_loadedEffectsData.Add(item: visualEffect);
				}

				// Sorted by ascending ID after each batch: IDs 7, 2, 5 become 2, 5, 7.
				_loadedEffectsData.Sort(comparison: (IVisualEffectData x, IVisualEffectData y) => { return x.ID.CompareTo(value: y.ID); });
			}
			else
			{
				_logger.LogError(message: "No visual effects loaded!");
			}

			// Raised in both branches, even after an empty batch, so listeners learn that the load
			// has ended.
			VisualEffectAssetsLoadedHandler loadAssetsComplete = AssetsLoaded;

			if (loadAssetsComplete != null)
			{
				loadAssetsComplete();
			}
		}
		
		private void OnSceneChanged(string oldScene, string newScene)
		{
			// Only leaving the gameplay scene clears the data and instances; other scene changes
			// keep them.
			if (oldScene == SceneNames.Gameplay)
			{
				UnloadAssets();
			}
		}
	}
}
