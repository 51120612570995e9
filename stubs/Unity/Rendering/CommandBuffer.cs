// Stand-in for Unity's UnityEngine.Rendering (CameraEvent, CommandBuffer, RenderTargetIdentifier).
// A command buffer keeps the list of commands recorded into it; nothing executes them.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public enum CameraEvent { BeforeImageEffects = 18 }

    public struct RenderTargetIdentifier
    {
        public RenderTargetIdentifier(Texture tex) { texture = tex; }
        internal Texture texture { get; }
    }

    public class CommandBuffer : IDisposable
    {
        private readonly List<string> m_Commands = new List<string>();

        public void Clear() => m_Commands.Clear();
        public void ClearRenderTarget(bool clearDepth, bool clearColor, Color backgroundColor) => m_Commands.Add($"ClearRenderTarget {clearDepth} {clearColor} {backgroundColor}");
        public void DrawRenderer(Renderer renderer, Material material) => m_Commands.Add($"DrawRenderer {renderer?.name} {material?.name}");
        public void SetRenderTarget(RenderTargetIdentifier rt) => m_Commands.Add($"SetRenderTarget {rt.texture?.name}");
        /// <summary>
        /// Dispose here only empties the command list, so the buffer can still record afterwards;
        /// Unity's Dispose frees the buffer's resources.
        /// </summary>
        public void Dispose() => m_Commands.Clear();
    }
}
