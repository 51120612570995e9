/*
 * Holds a renderer together with a parent transform, storing both references as given.
 */
using UnityEngine;

namespace Source.Game.Util
{
    public class CombineInstanceInfo
    {
        public Renderer _renderer = null;

        public Transform _parent = null;

        public CombineInstanceInfo(Renderer renderer, Transform parent)
        {
            _renderer = renderer;
            _parent = parent;
        }
    }
}
