using UnityEngine;

namespace Source.Game.Cameras
{
    /// <summary>
    /// Scene and UI rendering each have their own camera, so positions converted through one need
    /// not match the other.
    /// </summary>
    public interface ISceneCameras
    {
        /// <summary>
        /// Camera for the scene/game specifically
        /// </summary>
        Camera SceneCamera { get; }

        /// <summary>
        /// Camera for UI rendering, typically unscaled UI meant for game 
        /// i.e. nametags, particle system effects, and others
        /// </summary>
        Camera UICamera { get;}
    }
}
