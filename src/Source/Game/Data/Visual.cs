/*
 * Empty abstract ScriptableObject base; PickupVisualData derives from it.
 */
using UnityEngine;

namespace Source.Game.Data
{
    public abstract class Visual : ScriptableObject
    {
    }
}
