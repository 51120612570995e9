// Stand-in for Unity's renderer components in UnityEngine (Renderer and its kinds, MeshFilter).
// They draw nothing; they keep their materials, property blocks, sorting and colors.
using System;

namespace UnityEngine
{
    public class Renderer : Component
    {
        private System.Collections.Generic.Dictionary<int, object> m_Block = ShaderValues.Empty;
        private Material m_SharedMaterial;
        private bool m_Instanced;
        private string m_SortingLayerName = "Default";

        public bool enabled { get; set; } = true;
        public int sortingOrder { get; set; }
        /// <summary>
        /// Setting the ID leaves sortingLayerName as it was, whereas in Unity the ID and the name
        /// stay in step.
        /// </summary>
        public int sortingLayerID { get; set; }
        public string sortingLayerName
        {
            get => m_SortingLayerName;
            set { m_SortingLayerName = value; sortingLayerID = SortingLayer.NameToID(value); }
        }

        public Material sharedMaterial { get => m_SharedMaterial; set { m_SharedMaterial = value; m_Instanced = false; } }

        /// <summary>This renderer's own copy of the shared material, made on first use (as in Unity).</summary>
        public Material material
        {
            get
            {
                if (!m_Instanced && m_SharedMaterial != null)
                {
                    m_SharedMaterial = new Material(m_SharedMaterial) { name = m_SharedMaterial.name + " (Instance)" };
                    m_Instanced = true;
                }
                return m_SharedMaterial;
            }
            set { m_SharedMaterial = value; m_Instanced = true; }
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties) => m_Block = properties != null ? properties.m_Values : ShaderValues.Empty;

        public void GetPropertyBlock(MaterialPropertyBlock dest) => dest.m_Values = m_Block;

        /// <summary>World-space box: the local size below, scaled, around the transform's position.</summary>
        public Bounds bounds
        {
            // The box is centred on the transform's position and uses localScale only. It ignores
            // rotation, parent scale and any offset of the mesh or sprite from its pivot, whereas
            // Unity's bounds enclose the transformed geometry in world space.
            get
            {
                Vector3 s = LocalSize, scale = transform.localScale;
                return new Bounds(transform.position, new Vector3(Math.Abs(s.x * scale.x), Math.Abs(s.y * scale.y), Math.Abs(s.z * scale.z)));
            }
        }

        internal virtual Vector3 LocalSize
        {
            get
            {
                MeshFilter filter = GetComponent<MeshFilter>();
                return filter != null && filter.sharedMesh != null ? filter.sharedMesh.bounds.size : Vector3.zero;
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public sealed class ParticleSystemRenderer : Renderer { }

    public sealed class SpriteRenderer : Renderer
    {
        private Sprite m_Sprite;

        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
        public Vector2 size { get; set; }

        /// <summary>Setting a sprite also sets size to the sprite's size in world units.</summary>
        public Sprite sprite
        {
            get => m_Sprite;
            set
            {
                m_Sprite = value;
                if (value != null && value.pixelsPerUnit > 0f)
                    size = new Vector2(value.rect.width / value.pixelsPerUnit, value.rect.height / value.pixelsPerUnit);
            }
        }

        internal override Vector3 LocalSize => m_Sprite != null ? (Vector3)size : Vector3.zero;
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
        public Transform[] bones { get; set; } = new Transform[0];
        public bool updateWhenOffscreen { get; set; }

        internal override Vector3 LocalSize => sharedMesh != null ? sharedMesh.bounds.size : Vector3.zero;
    }

    public sealed class TrailRenderer : Renderer
    {
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;

        /// <summary>Removes the trail's points; no points are recorded here.</summary>
        public void Clear() { }
    }

    public sealed class LineRenderer : Renderer
    {
        private Vector3[] m_Positions = new Vector3[0];

        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;

        public int positionCount
        {
            get => m_Positions.Length;
            set => Array.Resize(ref m_Positions, Math.Max(0, value));
        }

        public void SetPositions(Vector3[] positions)
        {
            Array.Copy(positions, m_Positions, Math.Min(positions.Length, m_Positions.Length));
        }
    }

    public sealed class MeshFilter : Component
    {
        private Mesh m_Mesh;
        private bool m_Instanced;

        public Mesh sharedMesh { get => m_Mesh; set { m_Mesh = value; m_Instanced = false; } }

        /// <summary>This filter's own copy of the shared mesh, made on first use (as in Unity).</summary>
        public Mesh mesh
        {
            get
            {
                if (!m_Instanced)
                {
                    Mesh copy = new Mesh();
                    if (sharedMesh != null)
                    {
                        copy.vertices = sharedMesh.vertices; copy.normals = sharedMesh.normals; copy.uv = sharedMesh.uv;
                        copy.uv2 = sharedMesh.uv2; copy.colors = sharedMesh.colors; copy.triangles = sharedMesh.triangles;
                        copy.bindposes = sharedMesh.bindposes; copy.boneWeights = sharedMesh.boneWeights; copy.bounds = sharedMesh.bounds;
                        copy.name = sharedMesh.name + " Instance";
                    }
                    m_Mesh = copy;
                    m_Instanced = true;
                }
                return m_Mesh;
            }
            set { m_Mesh = value; m_Instanced = true; }
        }
    }
}
