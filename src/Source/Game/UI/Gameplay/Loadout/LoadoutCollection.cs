using System.Collections.Generic;
using SBM;
using UnityEngine;

namespace Source.Game.UI.Gameplay.Loadout
{
    public sealed class LoadoutCollection : SBMBehaviour
    {
        // Serialized field
        [SerializeField] private List<LoadoutSlotView> _slots;

        /// <summary>
        /// Getter for the list of loadout slots
        /// </summary>
        public List<LoadoutSlotView> Slots => _slots;
        
        /// <summary>
        /// Set scale of all elements
        /// </summary>
        /// <param name="scale">Scale Size</param>
        public void SetElementScale(float scale)
        {
            Vector3 localScale = new Vector3(scale, scale, 1.0f);
            
            if (_slots != null && _slots.Count > 0)
            {
                for (int i = 0; i < _slots.Count; i++)
                {
                    _slots[i].transform.localScale = localScale;
                }
            }
        }

        /// <summary>
        /// Set the slots based on the selected index
        /// </summary>
        /// <param name="index">Index of the slot we want to highlight</param>
        public void SetSelected(int index)
        {
            if (_slots != null && _slots.Count > 0)
            {
                for (int i = 0; i < _slots.Count; i++)
                {
                    if (i == index)
                    {
                        _slots[i].SetSelected(true);
                    }
                    else
                    {
                        _slots[i].SetSelected(false);
                    }
                }
            }
        }
    }
}
