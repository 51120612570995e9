/*
 * Places mod entries into rarity groups, each a set of layout lists with a fixed capacity, and
 * shows only the lists that hold entries. ModListView routes each call by rarity index to a
 * ModRarityGroup, which parents the entry under its first list with room and hides lists that
 * become empty. Initialize must run first: it passes the logger to each group and creates the
 * layout-controller list that OnEnable fills and ToggleLayoutControllers uses. Clear unparents
 * every entry and hides all lists.
 */
using System.Collections.Generic;
using SBM;
using SBM.DependencyInjection;
using UnityEngine;
using UnityEngine.UI;

#nullable enable

namespace Source.Game.UI.Menus.Armory
{
    /// <summary>
    /// Serialized so the inspector sets the capacity, list roots and counter; the constructor only
    /// creates the entry list.
    /// </summary>
    [System.Serializable]
    public sealed class ModRarityGroup
    {
        /// <summary>
        /// Maximum children a root may hold before Add moves on to the next root.
        /// </summary>
        [SerializeField] private int              _elementsPerList;
        [SerializeField] private LayoutGroup[]   _listRoots = null!;
        [SerializeField] private ModHeaderCounter _modCounter = null!;
        
        private List<ModEntry> _entries;
        private SBM.Logging.ISBMLog _logger = null!;

        public ModRarityGroup()
        {
            _entries = new List<ModEntry>();
        }

        /// <summary>
        /// Hides every root so the group stays hidden until Add places an entry in it; until this
        /// runs, _logger is null and Add logs no warnings.
        /// </summary>
        public void Initialize(SBM.Logging.ISBMLog logger)
        {
            _logger = logger;

            for (int i = 0; i < _listRoots.Length; i++)
            {
                if (_listRoots[i] != null)
                {
                    _listRoots[i].gameObject.SetActive(false);
                }
            }
        }
        
        /// <summary>
        /// With capacity 4 and two roots holding 4 and 1 children, the first root is full, so the
        /// entry goes under the second root and that root is activated if it was hidden.
        /// </summary>
        public void Add(ModEntry entry)
        {
            _entries.Add(entry);

            bool added = false;
            
            for (int i = 0; i < _listRoots.Length; i++)
            {
                if (_listRoots[i] != null && _listRoots[i].transform.childCount < _elementsPerList)
                {
                    added = true;
                    
                    entry.transform.SetParent(_listRoots[i].transform, false);
                    entry.transform.localScale = Vector3.one;

                    if (!_listRoots[i].gameObject.activeSelf)
                    {
                        _listRoots[i].gameObject.SetActive(true);
                    }
                    
                    break;
                }
            }

            // When every root is full the entry stays in _entries but is not parented, so it is
            // not shown.
            if (!added && _logger != null)
            {
                if (_listRoots.Length > 0)
                {
                    _logger.LogWarning("Mod entry could not be shown , group {0} can't fit the weapon, max size is {1}", _listRoots[0].name, _elementsPerList);
                }
                else
                {
                    _logger.LogWarning("Mod entry could not be shown, there's no list for its rarity");
                }
            }
        }

        public void Remove(ModEntry entry)
        {
            _entries.Remove(entry);
            // Keeping the world position lets the caller move the entry on without a jump.
            entry.transform.SetParent(null, true);
            
            for (int i = 0; i < _listRoots.Length; i++)
            {
                // Hides only roots that are left with no children.
                if (_listRoots[i].transform.childCount == 0 && _listRoots[i].gameObject.activeSelf)
                {
                    _listRoots[i].gameObject.SetActive(false);
                }
            }
        }

        public void Clear()
        {
            for (int i = 0; i < _listRoots.Length; i++)
            {
                if (_listRoots[i] != null)
                {
                    // Children are unparented, not destroyed.
                    _listRoots[i].transform.DetachChildren();
                    _listRoots[i].gameObject.SetActive(false);
                }
            }
            
            _entries.Clear();
        }

        /// <summary>
        /// Forwards the values to the header counter for this rarity.
        /// </summary>
        public void SetRarityCounter(int min, int max)
        {
            _modCounter.SetCounter(min, max);
        }
    }
    
    public sealed class ModListView : SBMBehaviour, IInitialize
    {
        [SerializeField] private ModRarityGroup[] _rarityLists = null!;

        private List<LayoutSectionController>? _layoutControllers;

        /// <summary>
        /// One group for each rarity index, so rarity values run from 0 up to this count minus one.
        /// </summary>
        public int NumberOfRarityCategories => _rarityLists.Length;
        
        public void Initialize()
        {
            for (int i = 0; i < _rarityLists.Length; i++)
            {
                _rarityLists[i].Initialize(_logger);
            }

            _layoutControllers = new List<LayoutSectionController>();
        }
        
        /// <summary>
        /// A rarity outside the array or a null slot logs an error and the entry is not placed.
        /// </summary>
        public void Add(ModEntry entry, int rarity)
        {
            if (rarity < _rarityLists.Length && _rarityLists[rarity] != null)
            {
                _rarityLists[rarity].Add(entry);
            }
            else
            {
                _logger.LogError("No rarity list for rarity " + rarity);
            }
        }

        public void Remove(ModEntry entry, int rarity)
        {
            if (rarity < _rarityLists.Length && _rarityLists[rarity] != null)
            {
                _rarityLists[rarity].Remove(entry);
            }
            else
            {
                _logger.LogError("No rarity list for rarity " + rarity);
            }
        }
        
        public void SetRarityCounter(int rarity , int min, int max)
        {
            _rarityLists[rarity].SetRarityCounter(min, max);
        }

        public void Clear()
        {
            for (int i = 0; i < _rarityLists.Length; i++)
            {
                if (_rarityLists[i] != null)
                {
                    _rarityLists[i].Clear();
                }
            }
        }
        
        /// <summary>
        /// Fills the controller list only after Initialize has created it and only while it is
        /// empty; if this runs before Initialize, the list is filled on the next enable.
        /// </summary>
        private void OnEnable()
        {
            if (_layoutControllers != null && _layoutControllers.Count == 0)
            {
                GetComponentsInChildren(_layoutControllers);
            }
        }
        
        /// <summary>
        /// Requires Initialize to have run; passes the flag to every layout controller found under
        /// this view.
        /// </summary>
        public void ToggleLayoutControllers(bool enabled)
        {
            for (int i = 0; i < _layoutControllers!.Count; i++)
            {
                _layoutControllers[i].ToggleLayoutGroups(enabled);
            }
        }
    }
}
