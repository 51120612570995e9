/*
 * Contract that exposes the Unity Camera a controller holds.
 */
using UnityEngine;

namespace Source.Game.Cameras
{
    public interface ICameraController
    {
        Camera Camera { get; }
    }
}
