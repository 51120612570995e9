/*
 * Declares a parameterless delegate type, SpawnAnimationCompleteHandler, that returns nothing.
 */
using UnityEngine;

namespace Source.Game.VisualEffects
{
    public delegate void SpawnAnimationCompleteHandler();
}
