/*
 * Holds vertex, normal, UV and color arrays for a mesh, kept by reference in public fields.
 */
using UnityEngine;

namespace Source.Game.Graphics {
    public class MeshBuffer {
        public Vector3[] _verts;
        public Vector3[] _normals;
        public Vector2[] _uvs;
        public Color[] _colors;

        /// <summary>
        /// The arrays are stored as given, not copied. Changes made by the caller show up here.
        /// </summary>
        public MeshBuffer(Vector3[] verts, Vector3[] normals, Vector2[] uvs, Color[] colors) {
            _verts = verts;
            _normals = normals;
            _uvs = uvs;
            _colors = colors;
        }
    }
}
