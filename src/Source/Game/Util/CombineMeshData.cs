/*
 * Pairs a CombineInstanceInfo with a mesh-and-matrix record by subclassing the SBM tuple type.
 */
using SBM.Tuples;
using UnityEngine;

namespace Source.Game.Util
{
    public class CombineMeshData : Tuple<CombineInstanceInfo, SBMCombineInstance>
    {
        public CombineMeshData(CombineInstanceInfo info, SBMCombineInstance instance) : base(info, instance)
        {
        }
    }

    public class SBMCombineInstance
    {
        public Mesh mesh;
        public Matrix4x4 transform;

        public SBMCombineInstance(Mesh mesh, Matrix4x4 transform)
        {
            this.mesh = mesh;
            this.transform = transform;
        }

        /// <summary>
        /// With no arguments there is no mesh, and the identity matrix leaves vertices where they
        /// are until a real transform is assigned.
        /// </summary>
        public SBMCombineInstance()
        {
            mesh = null;
            transform = Matrix4x4.identity;
        }
    }
}
