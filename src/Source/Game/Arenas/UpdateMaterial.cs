/*
 * On Start, reads the renderer's shared material and assigns that same reference back to
 * sharedMaterial.
 */
namespace Source.Game.Arenas
{
    using SBM;
    using UnityEngine;

    public sealed class UpdateMaterial : SBMBehaviour
    {
        /// <summary>
        /// Must be assigned in the Inspector, because Start uses it with no null check.
        /// </summary>
        [SerializeField]
        private Renderer _renderer;
        
        private void Start()
        {
            Material materialCopy = _renderer.sharedMaterial;
            _renderer.sharedMaterial = materialCopy;
        }
    }
}
