// Stand-in for Unity's Camera, Light, Canvas and CanvasGroup (UnityEngine). The camera renders
// nothing but converts between world, viewport and screen points for real (a camera looking along
// +z, unrotated, as in this 2-D game); the others keep their state.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }
    public enum LightType { Spot = 0, Directional = 1, Point = 2 }
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    public class Camera : Behaviour
    {
        private readonly List<(CameraEvent evt, CommandBuffer buffer)> m_CommandBuffers = new List<(CameraEvent, CommandBuffer)>();
        private float? m_Aspect;
        private Matrix4x4? m_Projection;

        /// <summary>The first enabled camera tagged "MainCamera".</summary>
        public static Camera main
        {
            get
            {
                foreach (Camera c in FindObjectsOfType<Camera>()) if (c.isActiveAndEnabled && c.CompareTag("MainCamera")) return c;
                return null;
            }
        }

        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public int cullingMask { get; set; } = -1;
        public float fieldOfView { get; set; } = 60f;
        public float orthographicSize { get; set; } = 5f;
        public bool orthographic { get; set; }
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float depth { get; set; }
        public bool allowHDR { get; set; } = true;
        public bool allowMSAA { get; set; } = true;
        public bool useOcclusionCulling { get; set; } = true;
        public RenderTexture targetTexture { get; set; }

        public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;

        /// <summary>Width over height of the target, unless set.</summary>
        public float aspect
        {
            get => m_Aspect ?? (pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f);
            set => m_Aspect = value;
        }

        /// <summary>The OpenGL-style projection of the camera's settings, unless set.</summary>
        public Matrix4x4 projectionMatrix
        {
            get
            {
                if (m_Projection.HasValue) return m_Projection.Value;
                float n = nearClipPlane, f = farClipPlane;
                Matrix4x4 m = Matrix4x4.identity;
                if (orthographic)
                {
                    m.SetRow(0, new Vector4(1f / (orthographicSize * aspect), 0f, 0f, 0f));
                    m.SetRow(1, new Vector4(0f, 1f / orthographicSize, 0f, 0f));
                    m.SetRow(2, new Vector4(0f, 0f, -2f / (f - n), -(f + n) / (f - n)));
                    m.SetRow(3, new Vector4(0f, 0f, 0f, 1f));
                }
                else
                {
                    float cot = 1f / (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
                    m.SetRow(0, new Vector4(cot / aspect, 0f, 0f, 0f));
                    m.SetRow(1, new Vector4(0f, cot, 0f, 0f));
                    m.SetRow(2, new Vector4(0f, 0f, -(f + n) / (f - n), -2f * f * n / (f - n)));
                    m.SetRow(3, new Vector4(0f, 0f, -1f, 0f));
                }
                return m;
            }
            set => m_Projection = value;
        }

        /// <summary>Half the view's height in world units at distance d in front of the camera.</summary>
        private float HalfHeight(float d) => orthographic ? orthographicSize : d * (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);

        /// <summary>
        /// These conversions use fieldOfView or orthographicSize, aspect and the camera's position,
        /// so a projectionMatrix that has been set does not affect them, unlike Unity.
        /// </summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 p = transform.position;
            float d = position.z - p.z, h = HalfHeight(d);
            if (h == 0f) return new Vector3(0.5f, 0.5f, d);
            return new Vector3((position.x - p.x) / (2f * h * aspect) + 0.5f, (position.y - p.y) / (2f * h) + 0.5f, d);
        }

        /// <summary>
        /// This is private here, whereas Unity's Camera makes ViewportToWorldPoint public.
        /// </summary>
        private Vector3 ViewportToWorldPoint(Vector3 position)
        {
            Vector3 p = transform.position;
            float h = HalfHeight(position.z);
            return new Vector3(p.x + (position.x - 0.5f) * 2f * h * aspect, p.y + (position.y - 0.5f) * 2f * h, p.z + position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
            => new Vector3(position.x / Math.Max(1, pixelWidth), position.y / Math.Max(1, pixelHeight), position.z);

        public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(ScreenToViewportPoint(position));

        public Ray ScreenPointToRay(Vector3 pos)
        {
            Vector3 v = ScreenToViewportPoint(pos);
            if (orthographic) return new Ray(ViewportToWorldPoint(new Vector3(v.x, v.y, nearClipPlane)), Vector3.forward);
            // In this stub a perspective ray starts at the camera's position, whereas Unity's ray
            // starts on the near clip plane.
            return new Ray(transform.position, (ViewportToWorldPoint(new Vector3(v.x, v.y, 1f)) - transform.position).normalized);
        }

        /// <summary>Unity renders the camera's view now; nothing is drawn here.</summary>
        public void Render() { }

        /// <summary>
        /// Buffers are only kept in a list and never run, whereas Unity executes each one at its
        /// camera event.
        /// </summary>
        public void AddCommandBuffer(CameraEvent evt, CommandBuffer buffer) => m_CommandBuffers.Add((evt, buffer));
    }

    public sealed class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
    }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public int sortingOrder { get; set; }
    }

    /// <summary>Alpha and interaction for a UI subtree; Selectable.IsInteractable reads interactable.</summary>
    public sealed class CanvasGroup : Behaviour
    {
        private float m_Alpha = 1f;

        public float alpha { get => m_Alpha; set => m_Alpha = Mathf.Clamp01(value); }
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }
}
