/*
 * Data asset, created from the editor's Data menu, that stores gib prefabs; GibPrefabs returns the
 * serialized list itself, not a copy.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Source.Game.Objects
{
    [CreateAssetMenu(menuName="Data/Gib Settings")]
    public sealed class GibSettings : ScriptableObject
    {
        [SerializeField]
        private List<Gib3d> _gibPrefabs;

        public List<Gib3d> GibPrefabs => _gibPrefabs;
    }
}
