/*
 * A pool factory for BloodSquib prefabs. Spawn, Despawn and Clear, used by BloodSquibService, come
 * from MonoFactory.
 */
using SBM.DependencyInjection.Factories;
using Source.Game.VisualEffects;
using UnityEngine;

namespace Source.Game.Factories
{
    public sealed class BloodSpurtFactory : MonoFactory<BloodSquib>
    {
        public BloodSpurtFactory(BloodSquib prefab, int initialSize = 10) : base(prefab, initialSize)
        {

        }
    }
}
