/*
 * Merges a character's skinned and rigid mesh renderers into one SkinnedMeshRenderer that draws
 * with a single atlas material. The work runs in two stages. Each CreateCombineMesh call, made
 * directly or through a CreateSingleCombineMesh overload, copies meshes, offsets bone weights,
 * gathers bones and bind poses, stores the result under an id, and appends each source's main
 * texture to a shared list. CreateCombos then packs all gathered textures into one atlas through
 * TexturePacker, rewrites every stored mesh's UVs into its atlas region, merges the meshes and
 * assigns them to the renderer on each stored dummy object. A rigid mesh is bound whole to a bone
 * named Prop1 or Prop2, which a skinned renderer must have registered earlier.
 */
using System.Collections.Generic;
using Source.Game.Util;
using UnityEngine;
using Transform = UnityEngine.Transform;

namespace Source.Game.Util
{
    // NOTE: Exclusively built for humanoid meshes atm for testing.
     
    /* ALGORITHM
     *
     * Markup Phase: Create a Mesh with all the weight for all bones
     * (this is create the bounds of the mesh and all the skinned weights) 
     * (we also need to mark the skinned and nonskinned objects so we know which ones to off)
     *
     * Then in the Skinning phase we can replace the mesh data with the mesh data of nonskinned objects as needed 
     *
     * Finally once all the meshes are in place we can pack them into a combined mesh atlas and place that upon the
     * main mesh once the creation is complete
     */
    
    public class MeshCombiner : System.IDisposable
    {
        /// <summary>
        /// Bone names that mark attachment points; a bone with either name is recorded in
        /// _parentMap so rigid meshes can later be weighted to it.
        /// </summary>
        private const string Prop1 = "Prop1";
        private const string Prop2 = "Prop2";

        /// <summary>
        /// Slots filled by AddRenderer; an entry whose renderer is null counts as a free slot.
        /// </summary>
        private List<CombineInstanceInfo> _renderers;
        /// <summary>
        /// Pending combines keyed by id; CreateCombineMesh fills it, and CreateCombos and
        /// RemoveCombinedMesh read it.
        /// </summary>
        private Dictionary<string, CombinedMesh> _combinedMeshes;
        private TexturePacker _texturePacker;
        /// <summary>
        /// Final renderers keyed by combine id, added in CreateCombos.
        /// </summary>
        private Dictionary<string, SkinnedMeshRenderer> _rendererMap;
        /// <summary>
        /// Main textures in the order renderers were processed, across all CreateCombineMesh calls;
        /// it is never cleared, so CreateCombos packs every texture gathered so far.
        /// </summary>
        private List<Texture2D> _materialTextures;
        /// <summary>
        /// Maps an attachment bone transform to its index in the combined bone list of the combine
        /// that first met it; only the first entry for a transform is kept, and the map persists
        /// across calls.
        /// </summary>
        private Dictionary<Transform, ParentInfo> _parentMap;
        public GameObject _testObject;

        public MeshCombiner()
        {
            _combinedMeshes = new Dictionary<string, CombinedMesh>();
            _renderers = new List<CombineInstanceInfo>();
            _texturePacker = new TexturePacker();
            _parentMap = new Dictionary<Transform, ParentInfo>();
            _materialTextures = new List<Texture2D>();
            _rendererMap = new Dictionary<string, SkinnedMeshRenderer>();
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Collects the SkinnedMeshRenderers and MeshRenderers on active objects under gameObject.
        /// Each one's transform must have a grandparent; any Animator found there is switched off
        /// while CreateCombineMesh reads bone poses and switched back on afterwards.
        /// </summary>
        public void CreateSingleCombineMesh(GameObject gameObject, Transform anchor, string combineId)
        {
            Renderer[] renderers = gameObject.GetComponentsInChildren<Renderer>();
            List<CombineInstanceInfo> infos = new List<CombineInstanceInfo>();
            Animator animator = null;
            List<Animator> animators = new List<Animator>();
            
            for (int i = 0; i < renderers.Length; i++)
            {
                Renderer renderer = renderers[i];
                // ONLY COMBINE SKINNED MESH RENDERERS AND MESH RENDERERS
                if (renderer is SkinnedMeshRenderer || renderer is MeshRenderer)
                {
                    infos.Add(new CombineInstanceInfo(renderer, anchor));

                    animator = renderer.transform.parent.parent.GetComponent<Animator>();

                    if (animator != null)
                    {
                        animator.enabled = false;
                        // The same Animator can be added once per renderer under it; re-enabling
                        // it more than once only repeats the same assignment.
                        animators.Add(animator);
                    }
                }
            }

            CreateCombineMesh(infos.ToArray(), combineId);

            foreach (Animator anim in animators)
            {
                if (anim != null)
                {
                    anim.enabled = true;
                }
            }
        }

        /// <summary>
        /// Wraps the given renderers without filtering by type; a null array does nothing, and an
        /// empty one still reaches CreateCombineMesh, which needs at least one element.
        /// </summary>
        public void CreateSingleCombineMesh(Renderer[] renderers, Transform anchor, string id)
        {
            if (renderers != null)
            {
                List<CombineInstanceInfo> infos = new List<CombineInstanceInfo>(renderers.Length);
                
                for (int i = 0; i < renderers.Length; i++)
                {
                    Renderer renderer = renderers[i];
                    infos.Add(new CombineInstanceInfo(renderer, anchor));
                }

                CreateCombineMesh(infos.ToArray(), id);
            }
        }

        /// <summary>
        /// Builds one combine entry from renderers in order. Skinned entries contribute a mesh
        /// copy, their bones and bind poses, and bone weights shifted by boneOffset; rigid entries
        /// contribute their mesh and one full weight per vertex on an attachment bone. boneWeights
        /// grows by each mesh's vertex count in the same order as combineInstances, which lets
        /// CreateCombos assign it to the merged mesh unchanged. id must not already be stored,
        /// since Dictionary.Add throws on a duplicate after the dummy object has been created.
        /// </summary>
        public void CreateCombineMesh(CombineInstanceInfo[] renderers, string id)
        {
            List<CombineMeshData> combineInstances = new List<CombineMeshData>();
            List<BoneWeight> boneWeights = new List<BoneWeight>();
            List<Transform> bones = new List<Transform>();
            List<Matrix4x4> bindPoses = new List<Matrix4x4>();
            
            // CREATE DUMMY OBJECT TO HOLD ALL THE COMBINED DATA
            GameObject dummyObject = new GameObject(id);
            // Placed at the root of the first renderer's hierarchy; all combine matrices and bind
            // poses below are expressed relative to this object's transform.
            dummyObject.transform.position = renderers[0]._renderer.transform.root.position;
            MeshFilter meshFilter = dummyObject.AddComponent<MeshFilter>();
            // This renderer receives the merged mesh in CreateCombos.
            SkinnedMeshRenderer skinnedMeshRenderer = dummyObject.AddComponent<SkinnedMeshRenderer>();
            SkinnedMeshRenderer meshRenderer;
            
            // Running count of bones already appended, used to shift a skinned mesh's local bone
            // indices. Example: after a 20-bone renderer, a second renderer's boneIndex0 of 3
            // becomes 23, and the offset then grows by that renderer's own bone count.
            int boneOffset = 0;
            
            for (int i = 0; i < renderers.Length; i++)
            {
                CombineInstanceInfo r = renderers[i];

                if (r._renderer == null)
                {
                    continue;
                }
                
                // ---------------
                // SKINNED COMBINE
                // ---------------
                if (r._renderer is SkinnedMeshRenderer)
                {
                    SBMCombineInstance combine = new SBMCombineInstance();
                    BoneWeight boneWeight;
                    SkinnedMeshRenderer renderer = r._renderer as SkinnedMeshRenderer;
                    Transform newParent = renderer.transform.parent.parent;

                    // Parents the dummy under the renderer's root, then moves the renderer's
                    // great-grandparent under the dummy, keeping world positions in both steps;
                    // each skinned renderer repeats this, so the dummy ends under the last one's
                    // root.
                    dummyObject.transform.SetParent(renderer.transform.root, true);
                    newParent.parent.SetParent(dummyObject.transform, true);
                    
                    // Texture order matches renderer order, but CreateCombos looks regions up by
                    // texture name, not by this index.
                    _materialTextures.Add(renderer.sharedMaterial.mainTexture as Texture2D);
                    meshRenderer = renderer as SkinnedMeshRenderer;

                    // Instantiate copies the shared mesh so the UV2 and later UV writes do not
                    // alter the asset.
                    Mesh mesh = Object.Instantiate(meshRenderer.sharedMesh);
                    
                    // ADD UVs FOR REMAPPING INFO MIGHT NEED TO ADD NORMALS
                    Vector2[] uvs = new Vector2[mesh.vertexCount];
                    
                    // UV2 x holds the renderer's index in the input array and y holds the mesh's
                    // triangle index count. Example: the third renderer with 300 triangle indices
                    // writes (2, 300) on every vertex.
                    for (var j = 0; j < uvs.Length; j++)
                    {
                        uvs[j] = new Vector2(i, mesh.triangles.Length);
                    }
                    
                    mesh.uv2 = uvs;
                    combine.mesh = mesh;
                    // Maps vertices from the renderer's local space into the dummy's local space;
                    // CreateCombos passes it to CombineMeshes with matrices applied.
                    combine.transform = dummyObject.transform.worldToLocalMatrix * renderer.transform.localToWorldMatrix;
                    
                    combineInstances.Add(new CombineMeshData(r, combine));

                    BoneWeight[] boneWeights3 = mesh.boneWeights;

                    // Records attachment bones by their index in the combined bone list. Example:
                    // a Prop1 bone at local index 5 after 20 earlier bones is stored as 25.
                    for (int b = 0; b < meshRenderer.bones.Length; b++)
                    {
                        Transform t = meshRenderer.bones[b];

                        if (t.name == Prop1 || t.name == Prop2)
                        {
                            if (!_parentMap.ContainsKey(t))
                            {
                                _parentMap.Add(t, new ParentInfo(b + boneOffset, t));
                            }
                        }
                    }
                    
                    // All four indices are shifted even when a weight is zero; the unused ones
                    // still point inside this renderer's own block of bones.
                    for (int k = 0; k < boneWeights3.Length; k++)
                    {
                        boneWeight = boneWeights3[k];
                        boneWeight.boneIndex0 += boneOffset;
                        boneWeight.boneIndex1 += boneOffset;
                        boneWeight.boneIndex2 += boneOffset;
                        boneWeight.boneIndex3 += boneOffset;
                        boneWeights.Add(boneWeight);
                    }

                    Dictionary<Transform, Matrix4x4> boneMap = new Dictionary<Transform, Matrix4x4>();
                    for (int j = 0; j < meshRenderer.bones.Length; j++)
                    {
                        if (!boneMap.ContainsKey(meshRenderer.bones[j]))
                        {
                            boneMap.Add(meshRenderer.bones[j], meshRenderer.sharedMesh.bindposes[j]);
                        }
                    }
                    
                    // COLLECT THE BIND POSES, BONES, AND MESHDATA
                    Matrix4x4[] newBindPoses = mesh.bindposes;
                    Transform[] transforms = meshRenderer.bones;

                    // Bones are appended without removing duplicates, so a bone shared by two
                    // renderers appears twice and each renderer's weights address their own copy.
                    // Bind poses come from each bone's current world transform relative to the
                    // dummy, not from the mesh's stored bind poses, so the result depends on the
                    // pose at call time.
                    for (int j = 0; j < transforms.Length; j++)
                    {
                        Transform transform = transforms[j];
                        bones.Add(transform);
                        bindPoses.Add(transform.worldToLocalMatrix * dummyObject.transform.localToWorldMatrix);
                    }
                    
                    boneOffset += renderer.bones.Length;
                    // ---------------
                    // SKINNED COMBINE
                    // ---------------
                }
                
                // ---------------
                // NON-SKINNED COMBINE
                // ---------------
                if (r._renderer is MeshRenderer)
                {
                    // Rigid branch: the mesh keeps its own vertices and is driven by a single
                    // attachment bone.
                    SBMCombineInstance combine = new SBMCombineInstance();
                    MeshRenderer renderer = r._renderer as MeshRenderer;
                    
                    _materialTextures.Add(renderer.sharedMaterial.mainTexture as Texture2D);
                    
                    // MeshFilter.mesh gives this filter its own mesh instance, so the UV writes
                    // below stay off the shared asset.
                    Mesh mesh = renderer.GetComponent<MeshFilter>().mesh;
                    
                    // The _parentMap lookup below requires r._parent to be a bone already
                    // registered from a Prop1 or Prop2 bone of an earlier skinned renderer;
                    // otherwise the dictionary indexer throws KeyNotFoundException.
                    Vector2[] uvs = new Vector2[mesh.vertexCount];

                    // FOR EACH UV POINT MAP THE MIN TRIANGLES AND THE MAX NUMBER OF TRIANGLES TO REMAP THEM LATER
                    ParentInfo parentInfo = _parentMap[r._parent];
                    
                    // UV2 x again holds the input index, while y holds the attachment bone's
                    // combined index instead of a triangle count.
                    for (var j = 0; j < uvs.Length; j++)
                    {
                        uvs[j] = new Vector2(i, parentInfo._boneOffset);
                    }
                    
                    mesh.uv2 = uvs;

                    // ADD A FIXED WEIGHT TO THE MESH EQUAL TO THE BONE OFFSET THAT WAS LAST IN ALL THE BONES
                    for (int j = 0; j < mesh.vertexCount; j++)
                    {
                        // Full weight on the attachment bone makes the rigid mesh follow that bone
                        // exactly; indices 1 to 3 point at bone 0 with zero weight. No bones or
                        // bind poses are added here because the index already refers to an
                        // appended bone.
                        BoneWeight boneWeightForZ;
                        boneWeightForZ = new BoneWeight();
                        boneWeightForZ.weight0 = 1.0f;
                        boneWeightForZ.weight1 = 0.0f;
                        boneWeightForZ.weight2 = 0.0f;
                        boneWeightForZ.weight3 = 0.0f;
                        int boneIndex = parentInfo._boneOffset;
                        boneWeightForZ.boneIndex0 = boneIndex;
                        boneWeightForZ.boneIndex1 = 0;
                        boneWeightForZ.boneIndex2 = 0;
                        boneWeightForZ.boneIndex3 = 0;
                        boneWeights.Add(boneWeightForZ);
                    }

                    combine.mesh = mesh;
                    combine.transform = dummyObject.transform.worldToLocalMatrix * renderer.transform.localToWorldMatrix;
                    // POSSIBLE PROBLEMS DUE TO THE PARENT OFFSET CHANGING FROM TOP TO BOTTOM
                    
                    combineInstances.Add(new CombineMeshData(r, combine));
                }

                // ---------------
                // NON-SKINNED COMBINE
                // ---------------
            }
            
            // Stores the gathered parts only; no mesh reaches the renderer until CreateCombos.
            _combinedMeshes.Add(id, new CombinedMesh(combineInstances, boneWeights, bones, bindPoses,
                null, meshFilter, skinnedMeshRenderer, dummyObject, id));
        }

        /// <summary>
        /// Destroys the dummy root, which Unity carries out at the end of the frame, and drops the
        /// entry. Returns true only when the id was present and removed; any renderer stored for it
        /// in _rendererMap stays there.
        /// </summary>
        public bool RemoveCombinedMesh(string meshId)
        {
            bool val = false;

            if (_combinedMeshes != null && _combinedMeshes.ContainsKey(meshId))
            {
                CombinedMesh combinedMesh = _combinedMeshes[meshId];
                Object.Destroy(combinedMesh._combinedMeshRoot);
                combinedMesh._combinedMeshRoot = null;
                val = _combinedMeshes.Remove(meshId);
            }
            
            return val;
        }

        /// <summary>
        /// Packs every gathered texture into one atlas, keyed by the shader name and shaded with
        /// it, then builds each stored combine's final mesh. PackTextures and _rendererMap both use
        /// Dictionary.Add, so a second call throws and all CreateCombineMesh calls must come first.
        /// </summary>
        public void CreateCombos()
        {
            _texturePacker.PackTextures(_materialTextures.ToArray(), "Custom/StandardCharacter", 4096, 4096);
            Material m = _texturePacker.GetBatchMaterial("Custom/StandardCharacter");

            foreach (KeyValuePair<string, CombinedMesh> entry in _combinedMeshes)
            {
                CombinedMesh combinedMesh = entry.Value;
                Mesh main = new Mesh();
                
                // GET THE ROOT OBJECT
                Renderer renderer = combinedMesh._meshData[0].First._renderer;
                // Hides the first source renderer; its grandparent is taken as the character root,
                // whose Animator is paused while the meshes are merged.
                renderer.enabled = false;
                Transform root = renderer.transform.parent.parent;
                Animator anim = root.GetComponent<Animator>();
                if (anim != null)
                {
                    anim.enabled = false;
                }
                List<CombineInstance> combineInstances = new List<CombineInstance>();
                
                for (int j = 0; j < combinedMesh._meshData.Count; j++)
                {
                    if (combinedMesh._meshData[j].Second.mesh == null)
                    {
                        continue;
                    }
                    
                    // The region is found by the source material's main texture name, the same
                    // name PackTextures gave it. An unmatched name yields a zero-size default
                    // region, which collapses every UV to its integer part.
                    string region = combinedMesh._meshData[j].First._renderer.sharedMaterial.mainTexture.name;
                    Vector2[] uvs = combinedMesh._meshData[j].Second.mesh.uv;
                    RegionAtlas atlasRegion = _texturePacker.GetRegion("Custom/StandardCharacter", region);

                    for (int k = 0; k < uvs.Length; k++)
                    {
                        // Keeps the integer tile part and maps only the fractional part into the
                        // region. Example: uv (1.25, 0.5) in a region spanning u 0.5 to 0.75 and v
                        // 0 to 0.5 becomes (1.5625, 0.25).
                        Vector2 inputUv = uvs[k];
                        float flooredX = Mathf.Floor(inputUv.x);
                        float flooredY = Mathf.Floor(inputUv.y);
                        float decimalX = inputUv.x - flooredX;
                        float decimalY = inputUv.y - flooredY;
                        Vector2 remappedCoords = atlasRegion.ToRectCoordinates(decimalX, decimalY);
                        remappedCoords.x += flooredX;
                        remappedCoords.y += flooredY;
                        uvs[k] = remappedCoords;
                    }

                    combinedMesh._meshData[j].Second.mesh.uv = uvs;
                    var data = combinedMesh._meshData[j].Second;
                    combineInstances.Add(new CombineInstance()
                    {
                        mesh =  data.mesh, 
                        transform = data.transform
                    });

                    if (anim != null)
                    {
                        anim.enabled = true;
                    }
                }
                
                // Merges into one submesh with each instance's matrix applied, so the vertex order
                // matches the order of the bone weights gathered earlier.
                main.CombineMeshes(combineInstances.ToArray(), true, true);  
                combinedMesh._renderer.sharedMesh = main;
                    
                combinedMesh._renderer.sharedMaterial = m;
                    
                // Weights, bones and bind poses are assigned after the merge; the weight array
                // length must equal the merged vertex count.
                combinedMesh._renderer.sharedMesh.boneWeights = combinedMesh._boneWeights.ToArray();
                combinedMesh._renderer.bones = combinedMesh._targetBones.ToArray();
                combinedMesh._renderer.sharedMesh.bindposes = combinedMesh._bindPoses.ToArray();
                    
                // Ends with updateWhenOffscreen enabled, so the skinned mesh keeps updating while
                // off screen.
                combinedMesh._renderer.updateWhenOffscreen = false;
                combinedMesh._renderer.updateWhenOffscreen = true;
                    
                main.RecalculateBounds();
                _rendererMap.Add(combinedMesh._id, combinedMesh._renderer);

                if (anim != null)
                {
                    anim.enabled = true;
                }
            }
        }

        // NON SKINNED ADDITIONS TO SKINNED MESHES
        public void InstallNonSkinnedMesh(Transform parent, Renderer renderer)
        {
        }

        public void CombineSkinnedMeshes(bool buildAtlas = true)
        {
        }

        public void RemoveMeshById(int id)
        {
        }

        /// <summary>
        /// Reuses the first slot whose renderer is null before appending, so freed slots are filled
        /// in order.
        /// </summary>
        public void AddRenderer(CombineInstanceInfo instanceInfo)
        {
            if (_renderers != null)
            {
                for (int i = 0; i < _renderers.Count; i++)
                {
                    if (_renderers[i]._renderer == null)
                    {
                        _renderers[i] = instanceInfo;
                        return;
                    }
                }

                _renderers.Add(instanceInfo);
            }
            else
            {
                Debug.LogError("_renderers has not been initialized.");
            }
        }

        public void ReplaceMesh(string id, Renderer objectRenderer)
        {
        }
    }
}
