/*
 * Initializable, disposable spawner; Spawn takes a 2D position and a 2D normal.
 */
using System;
using SBM.DependencyInjection;
using UnityEngine;

namespace Source.Game.VisualEffects
{
    public interface IPawnSpawnController: IInitialize, IDisposable
    {
        void Spawn(Vector2 position, Vector2 normal);
    }
    
}
