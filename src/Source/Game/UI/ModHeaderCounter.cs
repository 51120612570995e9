/*
 * Shows an icon and a "min / max" count in a header. Each setter skips its update when its
 * serialized reference is unassigned.
 */
using SBM;
using SBM.Utility;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI
{
    [System.Serializable]
    public class ModHeaderCounter : SBMBehaviour
    {
        [SerializeField] Image _icon;
        [SerializeField] TMPro.TextMeshProUGUI _modCounter;

        public void SetIcon(Sprite icon)
        {
            if (_icon != null)
            {
                _icon.sprite = icon;
            }
        }

        public void SetCounter(int min, int max)
        {
            if (_modCounter != null)
            {
                _modCounter.text = LUTUtility.GetIntStringFromLUT(min) + " / " + LUTUtility.GetIntStringFromLUT(max);
            }
        }
    }
}
