/*
 * Groups everything that belongs to one combined mesh under an id: the source entries, skinning
 * lists, Animator, MeshFilter, SkinnedMeshRenderer and root object. The constructor stores the
 * same list and component references it receives and does not copy them.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Source.Game.Util
{
    public class CombinedMesh
    {
        public List<CombineMeshData> _meshData = null;

        public List<BoneWeight> _boneWeights = null;

        public List<Transform> _targetBones = null;

        /// <summary>
        /// In Unity skinning, bind pose i belongs to bone i, so this list only makes sense in the
        /// same order as _targetBones.
        /// </summary>
        public List<Matrix4x4> _bindPoses = null;

        public Animator _animator = null;

        public MeshFilter _meshFilter = null;

        public SkinnedMeshRenderer _renderer = null;

        public GameObject _combinedMeshRoot = null;

        public string _id = null;

        public CombinedMesh(List<CombineMeshData> meshData,
                            List<BoneWeight> boneWeights,
                            List<Transform> bones,
                            List<Matrix4x4> bindPoses,
                            Animator animator,
                            MeshFilter meshFilter,
                            SkinnedMeshRenderer renderer,
                            GameObject combinedMeshRoot,
                            string id)
        {
            _meshData = meshData;
            _boneWeights = boneWeights;
            _targetBones = bones;
            _bindPoses = bindPoses;
            _animator = animator;
            _meshFilter = meshFilter;
            _renderer = renderer;
            _combinedMeshRoot = combinedMeshRoot;
            _id = id;
        }
    }
}
