using SBM;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.Menus.Armory
{
    /// <summary>
    /// Switches the layout groups of one section of a list on and off (the list turns them off while it
    /// animates, and back on to lay its entries out again).
    /// </summary>
    public sealed class LayoutSectionController : SBMBehaviour
    {
        [SerializeField] private LayoutGroup[] _layoutGroups;

        protected override void Awake()
        {
            base.Awake();

            if (_layoutGroups == null || _layoutGroups.Length == 0)
            {
                _layoutGroups = GetComponentsInChildren<LayoutGroup>(true);
            }
        }

        public void ToggleLayoutGroups(bool enabled)
        {
            if (_layoutGroups == null)
            {
                return;
            }

            for (int i = 0; i < _layoutGroups.Length; i++)
            {
                if (_layoutGroups[i] != null)
                {
                    _layoutGroups[i].enabled = enabled;
                }
            }
        }
    }
}
