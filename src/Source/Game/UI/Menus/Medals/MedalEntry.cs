/*
 * One pooled medal tile and its factory. Populate picks the sprite, tint and count label from a
 * medal and the player's unlock count, and remembers the ID and count so that a button click can
 * hand them, with this tile, to the owning MedalsView. SetGlow shows or hides the selection
 * highlight.
 */
using SBM.DependencyInjection.Factories;
using SBM.Utility;
using Source.Core.WebServices.Data;
using Source.Game.Atlases;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.Menus.Medals
{
    public class MedalEntry : MonoPoolable
    {
        private int _medalID;
        private int _medalCount;

        [SerializeField] private PressedButton _button;
        [SerializeField] private TextMeshProUGUI _unlockCountText;
        [SerializeField] private Image _medalImage;
        [SerializeField] private Image _glowImage;
        [SerializeField] private GameObject _bust;

        public MedalsView MedalsView { get; set; }

        protected override void Awake()
        {
            base.Awake();

            // Added in Awake and removed in OnDestroy, so each tile registers its click handler
            // once for its lifetime.
            if(_button != null)
            {
                _button.onClick.AddListener(OnClicked);
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if(_button != null)
            {
                _button.onClick.RemoveListener(OnClicked);
            }
        }

        public void Populate(MedalsAtlas medalAtlas, Medal medal, int unlockCount)
        {
            _medalID = medal.ID;
            _medalCount = unlockCount;

            // A mystery medal keeps its art hidden until it has been earned at least once.
            if(medal.IsMystery && _medalCount == 0)
            {
                _medalImage.sprite = medalAtlas.GetSprite("MedalMissing");
            }
            else
            {
                _medalImage.sprite = medalAtlas.GetSprite(medal.Asset);
            }

            // Unearned medals are tinted gray and hide the count; earned ones are drawn untinted
            // with an x-prefixed count.
            if (_medalCount == 0)
            {
                _medalImage.color = Color.gray;
                _unlockCountText.enabled = false;
            }
            else
            {
                _medalImage.color = Color.white;
                _unlockCountText.text = "x" + LUTUtility.GetIntStringFromLUT(_medalCount);
                _unlockCountText.enabled = true;
            }
        }

        public void SetGlow(bool isGlowActive)
        {
            _glowImage.enabled = isGlowActive;
            // The glow image and _bust object always switch together.
            _bust.SetActive(isGlowActive);
        }

        private void OnClicked()
        {
            // MedalsView must be assigned before a click; MedalCategoryView sets it when it spawns
            // the entry.
            MedalsView.SelectEntry(this, _medalID, _medalCount);
        }
    }

    public sealed class MedalEntryFactory : MonoFactory<MedalEntry>
    {
        /// <summary>
        /// initialSize defaults to 10 and is passed with the prefab to the base factory.
        /// </summary>
        public MedalEntryFactory(MedalEntry prefab, int initialSize = 10) : base(prefab, initialSize)
        {
        }
    }
}
