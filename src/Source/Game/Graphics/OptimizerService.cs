/*
 * Assigns each spawned character pawn one of eight batch slots, and every frame pushes the slots'
 * colours and body-part masks to global shader arrays. Spawn and removal signals claim and free
 * slots in _instanceColors, and the one-based slot number is passed to the pawn facade through
 * EncodeInstanceID. Body-part values live in _bodyPartCache, twelve floats per slot, and LateTick
 * uploads that cache as _BodyParts whether or not any slot is taken. A kill signal hooks the
 * victim's next death and respawn events, so that slot's mask is rewritten when they fire. Dispose
 * destroys every mesh held in the static mesh cache.
 */
using NorviRio.Core;
using Source.Core.ZalbenexClientService;
using Source.Core.NeonService;
using Source.Game.Data;
using Neon.Core.Entities;
using Source.Game.Objects.Pawns.Client;
using SBM.DependencyInjection;
using SBM.Logging;
using SBM.Tickers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;
using UnityEngine.Rendering;

namespace Source.Game.Graphics {
    public class OptimizerService : IInitialize, ILateTickable, IDisposable {
        private const int CombinedMeshThreshholdBeforeBuild = 24;

        /// <summary>
        /// Static, so the cache is shared by every instance and outlives any one of them; Dispose
        /// destroys each mesh in it and then empties it.
        /// </summary>
        private static Dictionary<int, Mesh> _meshCache = new Dictionary<int, Mesh>();
        private List<string> _addedNames;
        private INeonService _neonService;
        private List<BatchInstanceInfo> _instanceColors;
        /// <summary>
        /// Index n holds the colour of slot n+1. It starts all white, and a freed slot keeps its
        /// last colour here until a new pawn takes it.
        /// </summary>
        private Vector4[] _instanceColorBuffer;
        private List<GameObject> _objectsToBatch = new List<GameObject>();
        private ISBMLog _logger;
        private EntityFacadeRemovedSignal _entityFacadeRemoved;
        private PostFacadeSpawnedSignal _postEntitySpawned;
        private IVisualDataService _visualDataService;
        private PawnKilledSignal _pawnKilledSignal;
        private IZalbenexClientService _zalbenexClientService;
        /// <summary>
        /// The slot with one-based id n owns entries (n-1)*12 through (n-1)*12+11, so id 3 writes
        /// indices 24 to 35.
        /// </summary>
        private float[] _bodyPartCache = new float[96]; //8 * 12

        public OptimizerService(INeonService neonService, ISBMLog logger, EntityFacadeRemovedSignal entityFacadeRemovedSignal, PostFacadeSpawnedSignal postEntitySpawnedSignal, IVisualDataService visualDataService, PawnKilledSignal pawnKilledSignal, IZalbenexClientService zalbenexClientService) {
            _logger = logger;
            _neonService = neonService;
            _entityFacadeRemoved = entityFacadeRemovedSignal;
            _postEntitySpawned = postEntitySpawnedSignal;
            _visualDataService = visualDataService;
            _pawnKilledSignal = pawnKilledSignal;
            _zalbenexClientService = zalbenexClientService;

            if (_neonService == null)
                _logger.LogError("Neon Service failed to be injected");

            if (_entityFacadeRemoved == null)
                _logger.LogError("Entity facade removed signal failed to be injected");
            else
                _entityFacadeRemoved.Register(OnEntityFacadeRemoved);

            if (_postEntitySpawned == null)
                _logger.LogError("Post entity spawned signal failed to be injected");
            else
                _postEntitySpawned.Register(OnPostEntitySpawned);

            if (_visualDataService == null)
                _logger.LogError("Visual Data Service failed to be injected");

            if (_pawnKilledSignal == null)
                _logger.LogError("Pawn Killed Signal failed to be injected");
            else
                _pawnKilledSignal.Register(OnPawnKilled);

            if (_zalbenexClientService == null)
                _logger.LogError("ZalbenexClientService failed to be injected");

            _addedNames = new List<string>();
            _instanceColors = new List<BatchInstanceInfo>(8);
            _instanceColorBuffer = new Vector4[] { Color.white, Color.white, Color.white, Color.white, Color.white, Color.white, Color.white, Color.white };
            // Sets the global array to eight zero vectors up front, so the eight-entry buffer
            // uploaded later in LateTick matches its length.
            Shader.SetGlobalVectorArray("_InstanceColors", new Vector4[8]);
        }

        public static Dictionary<int, Mesh> MeshCache => _meshCache;

        public void Initialize() {
        }

        public void Dispose() {
            if (_meshCache != null) {
                foreach (KeyValuePair<int, Mesh> kp in _meshCache) {
                    if (kp.Value != null) {
                        UnityEngine.Object.Destroy(kp.Value);
                    }
                }

                _meshCache.Clear();
            }
        }

        /// <summary>
        /// Copies only non-null slots, so index i of the buffer keeps matching slot i+1; empty
        /// slots are skipped, not cleared.
        /// </summary>
        public void LateTick() {
            if (_instanceColors != null && _instanceColors.Count > 0) {
                for (int i = 0; i < _instanceColors.Count; i++) {
                    BatchInstanceInfo info = _instanceColors[i];
                    if (info != null) {
                        _instanceColorBuffer[i] = (Vector4)info._color;
                    }
                }

                Shader.SetGlobalVectorArray("_InstanceColors", _instanceColorBuffer);
            }

            // Uploaded every frame even with no pawns, so mask changes from spawn, death and
            // respawn take effect on the next LateTick.
            Shader.SetGlobalFloatArray("_BodyParts", _bodyPartCache);
        }

        /// <summary>
        /// Claims a slot for a new character pawn. The first null slot is reused; otherwise the
        /// list grows. Only when all eight entries are filled does it search the live pawn facades
        /// for an id none of them holds.
        /// </summary>
        private void OnPostEntitySpawned(INetworkedEntity entity) {
            if (entity is NorviRio.Core.CharacterEntity) {
                PawnFacade playerFacade = _neonService.GetEntityFacade<PawnFacade>(entity);
                // With an empty list the pawn is appended without checking BatchInfo and gets id
                // 1.
                if(_instanceColors.Count > 0) {
                    if(playerFacade.BatchInfo != null) {
                        bool foundStatus = false;
                        for(int i = 0; i < _instanceColors.Count; i++) {
                            BatchInstanceInfo info = _instanceColors[i];
                            if(info == null) {
                                _instanceColors[i] = playerFacade.BatchInfo;
                                playerFacade.EncodeInstanceID(i + 1);
                                foundStatus = true;
                                break;
                            }
                        }

                        // Eight entries with none null means every slot is taken; a list shorter
                        // than eight can still grow.
                        if(foundStatus == false) {//Failed to find a null index. This is bad and is probably because despawn never got called 
                            if(_instanceColors.Count == 8) {
                                Debug.LogWarning("OnEntityDespawn failed to be executed. No free batch info objects were found");
                                ReadOnlyCollection<PawnFacade> facades = _zalbenexClientService.PawnFacades;

                                int freeIndex = -1;
                                bool failed = false;
                                // Tries ids 1 to 8 in turn and keeps the first that no facade in
                                // PawnFacades carries. For example, if the facades hold 1, 2 and
                                // 4, id 3 is chosen and slot index 2 is overwritten.
                                for(int j = 0; j < _instanceColors.Count; j++) {
                                    int test = j + 1;
                                    failed = false;
                                    for(int i = 0; i < facades.Count; i++) {
                                        PawnFacade facade = facades[i];
                                        if(facade.BatchInstanceID == test) {
                                            failed = true;
                                            break;
                                        }
                                    }

                                    if(!failed) {
                                        freeIndex = test;
                                        break;
                                    }
                                }

                                if(freeIndex != -1) {
                                    Debug.LogFormat("Found Unused Index {0} Instance Colors Count {1}", freeIndex, _instanceColors.Count);
                                    _instanceColors[freeIndex - 1] = playerFacade.BatchInfo;
                                    playerFacade.EncodeInstanceID(freeIndex);
                                } else {
                                    Debug.LogError("No Valid Batched Info Slots were free.");
                                }
                            } else {
                                // Appending makes the new entry's index Count-1, so the id passed
                                // on is Count; the fourth entry gets id 4.
                                _instanceColors.Add(playerFacade.BatchInfo);
                                playerFacade.EncodeInstanceID(_instanceColors.Count);
                            }
                        }
                    }
                } else {
                    _instanceColors.Add(playerFacade.BatchInfo);
                    playerFacade.EncodeInstanceID(_instanceColors.Count);
                }

                //Update Body Part Mask
                if (playerFacade.BatchInstanceID != 0) {
                    // A pawn whose BatchInstanceID is still 0 got no slot, so nothing is written
                    // for it.
                    for (int i = 0; i < playerFacade.BatchInfo._bodyParts.Length; i++) {
                        float partValue = playerFacade.BatchInfo._bodyParts[i];
                        _bodyPartCache[((playerFacade.BatchInstanceID - 1) * 12) + i] = partValue;
                    }
                }
            }
        }

        /// <summary>
        /// Frees the pawn's slot by nulling it so the next spawn can reuse that index. The list
        /// never shrinks, so the ids of other pawns stay valid.
        /// </summary>
        private void OnEntityFacadeRemoved(INetworkedEntity entity) {
            if (entity is NorviRio.Core.CharacterEntity) {
                PawnFacade playerFacade = _neonService.GetEntityFacade<PawnFacade>(entity);
                if(playerFacade != null) {
                    if(playerFacade.BatchInfo != null) {
                        _addedNames.Remove(playerFacade.OwnerName);
                        _instanceColors[playerFacade.BatchInstanceID - 1] = null;
                    }
                    // Indices 0 to 2 of BatchedRenderers are read directly, so the facade must
                    // have at least three of them.
                    _objectsToBatch.Remove(playerFacade.BatchedRenderers[0].gameObject);
                    _objectsToBatch.Remove(playerFacade.BatchedRenderers[1].gameObject);
                    _objectsToBatch.Remove(playerFacade.BatchedRenderers[2].gameObject);
                }
            }
        }

        /// <summary>
        /// Subscribes to the victim facade's next death and next respawn; each handler removes
        /// itself after it runs.
        /// </summary>
        private void OnPawnKilled(BasePlayerController victim, BasePlayerController killer, KillInfo info) {
            if(victim != null && victim.ControlledEntity is NorviRio.Core.CharacterEntity) {
                PawnFacade pawnFacade = _neonService.GetEntityFacade<PawnFacade>(victim.ControlledEntity);
                if(pawnFacade != null) {
                    pawnFacade.FacadeDied += OnFacadeKilled;
                    pawnFacade.FacadeSpawned += OnFacadeSpawned;
                } else {
                    Debug.LogError("Player Facade was null during OnPawnKilled");
                }
            }
        }

        /// <summary>
        /// Passing int.MinValue means no override, so the slot's entries are restored to the
        /// facade's own _bodyParts values.
        /// </summary>
        private void OnFacadeKilled(PawnFacade playerFacade) {
            WriteMaskToShaderBuffer(playerFacade, int.MinValue);
            playerFacade.FacadeDied -= OnFacadeKilled;
        }

        /// <summary>
        /// Sets every body-part entry of the slot to 1 when the facade respawns.
        /// </summary>
        private void OnFacadeSpawned(PawnFacade playerFacade) {
            WriteMaskToShaderBuffer(playerFacade, 1);
            playerFacade.FacadeSpawned -= OnFacadeSpawned;
        }
     
        /// <summary>
        /// int.MinValue marks "use the stored part value". Any other overrideValue is written to
        /// every entry that _bodyParts covers; for example, 1 makes each of them read 1.0.
        /// </summary>
        private void WriteMaskToShaderBuffer(PawnFacade playerFacade, int overrideValue = int.MinValue) {
			if (playerFacade != null && playerFacade.BatchInstanceID != 0) {
				for (int i = 0; i < playerFacade.BatchInfo._bodyParts.Length; i++) {
					float partValue = playerFacade.BatchInfo._bodyParts[i];
					float result = overrideValue != int.MinValue ? overrideValue : partValue;
					_bodyPartCache[((playerFacade.BatchInstanceID - 1) * 12) + i] = result;
				}
			}
		}
	}
}
