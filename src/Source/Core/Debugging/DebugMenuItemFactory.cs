/*
 * Pool of DebugMenuItem instances built from one prefab. Initialize fills the pool up front, and
 * every instance survives scene loads.
 */
using SBM.DependencyInjection.Factories;
using UnityEngine;

namespace Source.Core.Debugging
{
    /// <summary>
    ///     A factory used to create MenuItems.
    /// </summary>
    public sealed class DebugMenuItemFactory : MonoFactory<DebugMenuItem>
    {
        //-----------------------------------------------------------------------------
        // Constructor.
        //-----------------------------------------------------------------------------

        public DebugMenuItemFactory(DebugMenuItem prefab, int initialSize = 10)
            : base(prefab, initialSize)
        {
        }
        
        //-----------------------------------------------------------------------------
        // Public Methods.
        //-----------------------------------------------------------------------------
        
        /// <summary>
        ///     Initializes the pool.
        /// </summary>
        public override void Initialize()
        {
            // When the prefab or list is missing, nothing is created and no error is logged.
            if (_prefab != null && _objects != null)
            {
                for (var i = 0; i < _poolSize; i++)
                {
                    var item = Object.Instantiate(_prefab);

                    if (item != null)
                    {
                        // Survives scene loads, so the pool outlives the scene that built it.
                        Object.DontDestroyOnLoad(item);

                        _objects.Add(item);
                        // Release runs only after the item has been added to _objects, so the pool
                        // already tracks it.
                        item.Release();
                    }
                }
            }
        }
    }
}
