/*
 * Applies one serialized sorting layer and order to every renderer on this object and its active
 * children when the object starts.
 */
using UnityEngine;

namespace Source.Game.Graphics
{
    public class SetSortingLayer : MonoBehaviour
    {
        [SerializeField]
        private int _orderInLayer;
        [SerializeField]
        private SortingLayer _sortingLayer;

        private void Start()
        {
            Renderer[] renderers = GetComponentsInChildren<Renderer>();
            for (int i = 0; i < renderers.Length; i++)
            {
                Renderer renderer = renderers[i];
                if (renderer != null)
                {
                    // The serialized value, cast to an integer, indexes the project's
                    // sorting-layer list, so a value outside that list throws here.
                    renderer.sortingLayerName = UnityEngine.SortingLayer.layers[(int)_sortingLayer].name;
                    renderer.sortingOrder = _orderInLayer;
                    // The id is resolved from the name just assigned, so name and id point to the
                    // same layer.
                    renderer.sortingLayerID = UnityEngine.SortingLayer.NameToID(renderer.sortingLayerName);
                }
            }
        }
    }
}
