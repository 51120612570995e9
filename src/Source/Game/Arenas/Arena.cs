/*
 * Scene component holding an arena's Inspector-set background color and its list of parallax
 * layers, both exposed through getters only.
 */
namespace Source.Game.Arenas
{
    using SBM;
    using System.Collections.Generic;
    using UnityEngine;

    public sealed class Arena : SBMBehaviour, IArena
    {
        [SerializeField]
        private Color _backgroundColor;

        /// <summary>
        /// Starts as an empty list, and the getter returns this same list, so edits made by callers
        /// change the arena's layers.
        /// </summary>
        [SerializeField]
        private List<ArenaParallaxObject> _parallaxLayers = new List<ArenaParallaxObject>();

        public List<ArenaParallaxObject> ParallaxLayers
        {
            get
            {
                return _parallaxLayers;
            }
        }
        
        public Color BackgroundColor
        {
            get
            {
                return _backgroundColor;
            }
        }
    }
}
