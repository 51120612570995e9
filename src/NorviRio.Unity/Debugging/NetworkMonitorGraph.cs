/*
 * Draws a small scrolling bandwidth graph for each active NetworkMonitor, plus ping and RTT labels
 * from the injected GameClient. LateUpdate advances every monitor's texture by one column per
 * frame. OnGUI then stacks those textures from the bottom-left of the screen upward. The
 * dictionary owns the textures: OnDisable destroys them, and they are rebuilt on the next
 * LateUpdate.
 */
using Neon.Core.Client;
using Neon.Debug;
using SBM;
using SBM.DependencyInjection;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace NorviRio.Unity.Debugging
{
    public class NetworkMonitorGraph : SBMBehaviour, IInitialize, IDisposable
    {
        /// <summary>
        /// One 128x60 texture per monitor, created on the first UpdateGraph call for that monitor.
        /// </summary>
        private Dictionary<NetworkMonitor, Texture2D> _graph = new Dictionary<NetworkMonitor, Texture2D>();

        [Inject]
        public GameClient GameClient { get; set; }

        public void Initialize()
        {
            if (GameClient == null)
            {
                LogError("Neon client not injected!");
            }
        }

        public void Dispose()
        {
            GameClient = null;
        }

        /// <summary>
        /// Texture2D objects hold native resources that must be freed with Destroy; clearing the
        /// dictionary afterwards makes UpdateGraph build fresh textures if the component is enabled
        /// again.
        /// </summary>
        void OnDisable()
        {
            foreach (NetworkMonitor monitor in _graph.Keys)
            {
                UnityEngine.Object.Destroy(_graph[monitor]);
            }
            _graph.Clear();
        }

        void LateUpdate()
        {

            for (int i = 0; i < NetworkMonitor.ActiveMonitors.Count; ++i)
            {
                UpdateGraph(NetworkMonitor.ActiveMonitors[i]);
            }
        }

        void OnGUI()
        {
            // Start from the bottom
            float yOffs = 8;

            for (int i = 0; i < NetworkMonitor.ActiveMonitors.Count; ++i)
            {
                // A monitor that became active after the last LateUpdate has no texture yet, so it
                // is skipped for this frame.
                if (!_graph.ContainsKey(NetworkMonitor.ActiveMonitors[i]))
                {
                    continue;
                }

                Texture2D tex = _graph[NetworkMonitor.ActiveMonitors[i]];
                // GUI y grows downward, so subtracting the height and offset anchors the graph to
                // the bottom; the first 60-pixel graph is drawn at y = Screen.height - 68.
                GUI.DrawTexture(new Rect(8, Screen.height - tex.height - yOffs, tex.width, tex.height), tex);
                GUI.Label(new Rect(8, Screen.height - tex.height - yOffs, tex.width, tex.height), $"{NetworkMonitor.ActiveMonitors[i].Name}\n{NetworkMonitor.ActiveMonitors[i].TotalBytesPerSecond / 1000.0f:0.0} KB/s");

                // Each next graph sits one texture height plus an 8-pixel gap above the previous
                // one.
                yOffs += tex.height + 8;
            }

            if (GameClient != null)
            {
                // Ping is shown as half the RTT, floored; an RTT of 85 ms gives "Ping: 42ms" and
                // "RTT: 85ms".
                GUI.Label(new Rect(144, Screen.height - 40, 200, 100), $"Ping:\t{Mathf.FloorToInt(GameClient.RTT * 0.5f)}ms");
                GUI.Label(new Rect(144, Screen.height - 24, 200, 100), $"RTT:\t{Mathf.FloorToInt(GameClient.RTT)}ms");
            }
        }

        /// <summary>
        /// Scrolls the texture left by one pixel, then writes this frame's bandwidth as a new
        /// right-hand column. Unity's pixel arrays start at the bottom row, so the bar grows
        /// upward.
        /// </summary>
        void UpdateGraph(NetworkMonitor monitor)
        {
            // Copy the existing texture and store the new one
            UnityEngine.Texture2D texture = null;

            if (!_graph.ContainsKey(monitor))
            {
                // A new texture is filled with semi-transparent black once, so the history starts
                // empty rather than holding uninitialised pixels.
                texture = new UnityEngine.Texture2D(128, 60, TextureFormat.ARGB32, false, false);
                _graph[monitor] = texture;

                // Set to semi transparent background
                UnityEngine.Color32[] colors = texture.GetPixels32();
                for (int i = 0; i < colors.Length; ++i)
                {
                    colors[i] = new UnityEngine.Color32(0, 0, 0, 100);
                }
                texture.SetPixels32(colors);
                texture.Apply();
            }
            else
            {
                texture = _graph[monitor];
            }

            UnityEngine.Color32[] pixels = texture.GetPixels32();
            for (int i = 0; i < texture.height; ++i)
            {
                int offset = i * texture.width;

                // Stops at width - 1 because each pixel copies its right neighbour; the last
                // column is overwritten below.
                for (int j = 0; j < texture.width - 1; ++j)
                {
                    int index = j + offset;
                    pixels[index] = pixels[index + 1];
                }
            }

            int bytesPerLastFrame = 0;

            // Drains every byte count queued since the last frame while holding a lock on the
            // queue object itself, so any writer that locks the same queue cannot interleave with
            // the drain.
            lock (monitor.QueuedBytesPerFrame)
            {
                while (monitor.QueuedBytesPerFrame.Count > 0)
                {
                    bytesPerLastFrame += monitor.QueuedBytesPerFrame.Dequeue();
                }
            }

            float bandwidthUsed = bytesPerLastFrame / 1000.0f; // Bytes to kilobytes
            Color32 color = new Color32(255, 255, 0, 255);  // Yellow
            // One kilobyte in a frame fills the full height: 500 bytes gives 0.5 * 60 = 30 rows in
            // yellow, while 1000 bytes or more is clamped to 60 rows and turns red.
            int maxHeight = (int)(bandwidthUsed * texture.height);
            if (maxHeight >= texture.height)
            {
                maxHeight = texture.height;
                color = new Color32(255, 0, 0, 255);        // Red
            }

            Color32 SEMI_TRANSPARENT_COLOR = color;
            SEMI_TRANSPARENT_COLOR.a = 128;
            for (int i = 0; i < texture.height; ++i)
            {
                // Every sixth row (0, 6, ... 54) always gets a dark red mark, whatever the bar
                // height, so the column shows a fixed horizontal scale.
                if (i % 6 == 0)
                {
                    // Mark the critical bandwidth usage area
                    pixels[(i * texture.width) + (texture.width - 1)] = new Color32(128, 0, 0, 255);
                }
                else if (i < maxHeight)
                {
                    pixels[(i * texture.width) + (texture.width - 1)] = SEMI_TRANSPARENT_COLOR;
                }
                else
                {
                    pixels[(i * texture.width) + (texture.width - 1)] = new Color32(0, 0, 0, 100);
                }
            }

            // The top pixel of the bar is drawn fully opaque and overrides any row mark; nothing
            // is drawn for a frame with zero bytes.
            if (maxHeight > 0)
            {
                int bottom = (maxHeight - 1) * texture.width;
                bottom += texture.width - 1;
                pixels[bottom] = color;
            }

            // Apply uploads the edited pixels to the GPU; without it the GUI would keep drawing
            // the old texture.
            texture.SetPixels32(pixels);
            texture.Apply();
        }
    }
}
