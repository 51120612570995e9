/*
 * Holds sorting layer IDs, which are integers rather than names, each resolved from its name once
 * during static initialization.
 */
using UnityEngine;

namespace Source.Game.Util
{
    public static class SortingLayerNames
    {
        public static readonly int Projectiles = SortingLayer.NameToID("Projectiles");

        public static readonly int ProjectileTrails = SortingLayer.NameToID("ProjectileTrails");
    }
}
