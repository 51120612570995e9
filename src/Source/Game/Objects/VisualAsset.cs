/*
 * Abstract base component that holds a serialized renderer reference and exposes it read-only.
 */
using UnityEngine;

namespace Source.Game.Objects
{
    public abstract class VisualAsset : SBM.SBMBehaviour
    {
        [SerializeField]
        protected Renderer _renderer;
        
        protected VisualAsset()
        {
            
        }

        public Renderer Renderer => _renderer;
    }
}
