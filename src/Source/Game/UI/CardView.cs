using UnityEngine;
using UnityEngine.UI;
using SBM;
using SBM.DependencyInjection;
using Source.Core.WebServices;
using Source.Core.ResourceServices;
using Source.Core.WebServices.Data;
using Source.Game.Data;
using TMPro;

namespace Source.Game.UI
{
    /// <summary>
    /// Implementation of the card display.
    /// </summary>
    public sealed class CardView : SBMBehaviour, IInitialize
    {
        private const int JepackDeathID = 1001;

        /// <summary>
        /// Alpha given to unowned cards; owned cards use full alpha.
        /// </summary>
        private const float DesaturationStrength = 0.2f;

        /// <summary>
        /// Write-only injection; every Set method returns early while this stays null.
        /// </summary>
        [Inject]
        public IVisualDataService VisualDataService
        {
            set
            {
                _visualDataService = value;
            }
        }

        [Inject]
        public IDataService DataService
        {
            set
            {
                _dataService = value;
            }
        }

        /// <summary>
        /// Used to configure the card size.
        /// </summary>
        public Image WeaponCardImage
        {
            get
            {
                return _image;
            }
        }

        [SerializeField]
        private Image _background;

        [SerializeField]
        private Image _image;

        [SerializeField]
        private TextMeshProUGUI _name;

        private IVisualDataService _visualDataService;
        private IDataService _dataService;

        private IEquippable _equippable;

        /// <summary>
        /// Initial configuration.
        /// </summary>
        protected override void Awake()
        {
            if (_image != null)
            {
                // Kept hidden until the sprite callback supplies an image.
                _image.enabled = false;
            }

            if (_background != null)
            {
                // White leaves the background sprite untinted, so SetCardTint only ever changes
                // its alpha.
                _background.color = Color.white;
            }
        }

        /// <summary>
        /// Dependency Injection Check.
        /// </summary>
        public void Initialize()
        {
            // Only logs; a missing service makes later Set calls do nothing rather than throw.
            if (_visualDataService == null)
            {
                LogError("injection failed, IVisualDataService is null.");
            }

            if (_dataService == null)
            {
                LogError("injection failed, reference to IDataService is null.");
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            _visualDataService = null;
            _equippable = null;
        }

        /// <summary>
        /// Allows us to set the tint of the card and the background image on the card.
        /// </summary>
        public void SetCardTint(bool isOwned)
        {
            if (_image != null)
            {
                Color currentColor = _image.color;
                // Only alpha changes; the existing RGB tint is kept.
                currentColor.a = isOwned == true ? 1f : DesaturationStrength;
                _image.color = currentColor;
            }

            if (_background != null)
            {
                Color currentColor = _background.color;
                currentColor.a = isOwned == true ? 1f : DesaturationStrength;
                _background.color = currentColor;
            }
        }

        /// <summary>
        /// Give it an integer and it will look up the weapon information and assign the
        /// name using the dataservice directly.
        /// </summary>
        public void SetWeapon(int id)
        {
            if (_dataService != null)
            {
                // Nothing happens when the data service is missing; a null weapon is ignored by
                // the overload.
                SetWeapon(_dataService.GetWeapon(id));
            }
        }

        /// <summary>
        /// Give it the weapon information and it will assign the name.
        /// </summary>
        public void SetWeapon(Weapon data)
        {
            if (data == null || _visualDataService == null)
            {
                return;
            }

            if (_name != null)
            {
                _name.text = data.Name;
            }

            // The name is already updated even when no visual data exists for this ID and no art
            // loads.
            WeaponVisualData weaponData = _visualDataService.GetWeapon(data.ID);

            if (weaponData != null)
            {
                _equippable = weaponData;

                // Perk visuals take priority over the weapon's own for the card art.
                if (weaponData.PerkVisualData != null)
                {
                    _equippable = weaponData.PerkVisualData;
                }

                // Hidden first so the previous card's art is not shown while the new sprites load.
                HideSprites();
                // Loads complete through callbacks; each callback re-enables its own image.
                _visualDataService.GetCardBackground(_equippable, OnCardBackgroundLoaded);
                _visualDataService.GetCardSprite(_equippable, OnWeaponCardImageLoaded);
            }
        }

        /// <summary>
        /// Give it an integer and it will look up the perk information and assign the
        /// name using the dataservice directly.
        /// </summary>
        public void SetPerk(int id)
        {
            if (_dataService != null)
            {
                SetPerk(_dataService.GetPerk(id));
            }
        }

        /// <summary>
        /// Give it the perk information and it will assign the name.
        /// </summary>
        public void SetPerk(Perk perk)
        {
            if (perk == null || _visualDataService == null)
            {
                return;
            }

            if (_name != null)
            {
                _name.text = perk.Name;
            }

            HideSprites();

            _equippable = _visualDataService.GetPerk(perk.ID);

            _visualDataService.GetCardBackground(_equippable, OnCardBackgroundLoaded);
            _visualDataService.GetCardSprite(_equippable, OnWeaponCardImageLoaded);
        }

        /// <summary>
        /// Give it an integer and it will look up the avatar information and assign the
        /// name using the dataservice directly.
        /// </summary>
        public void SetAvatar(int id)
        {
            SetAvatar(_dataService.GetAvatar(id));
        }

        /// <summary>
        /// Give it the avatar information and it will assign the name.
        /// </summary>
        public void SetAvatar(Source.Core.WebServices.Data.Avatar avatar)
        {
            if (avatar == null || _visualDataService == null)
            {
                return;
            }

            if (_name != null)
            {
                _name.text = avatar.Name;
            }

            HideSprites();

            _equippable = _visualDataService.GetAvatar(avatar.ID);

            // Requests are skipped for missing images, so no load is issued without a target to
            // receive it.
            if (_background != null)
            {
                _visualDataService.GetCardBackground(_equippable, OnCardBackgroundLoaded);
            }

            if (_image != null)
            {
                _visualDataService.GetCardSprite(_equippable, OnWeaponCardImageLoaded);
            }
            
        }

        public void ClearSprite()
        {
            // Release needs _equippable to still name the item that loaded the sprite; when it is
            // null, sprites stay assigned and are not released.
            if (_image != null && _image.sprite != null && _equippable != null)
            {
                _visualDataService.ReleaseCardSprite(_equippable, _image.sprite);
                _image.sprite = null;
                _image.enabled = false;
            }

            if (_background != null && _background.sprite != null && _equippable != null)
            {
                _visualDataService.ReleaseCardBackground(_equippable, _background.sprite);
                _background.sprite = null;
                _background.enabled = false;
            }

            // Cleared afterwards, so a second call releases nothing.
            _equippable = null;
        }

        /// <summary>
        /// Hide all the sprites until we are ready to display them.
        /// </summary>
        private void HideSprites()
        {
            if (_image != null)
            {
                _image.enabled = false;
            }

            if (_background != null)
            {
                _background.enabled = false;
            }
        }

        /// <summary>
        /// Callback for loaded card sprites.
        /// </summary>
        private void OnWeaponCardImageLoaded(Sprite sprite)
        {
            // A null sprite leaves the card image hidden.
            if (_image != null && sprite != null)
            {
                _image.sprite = sprite;
                _image.enabled = true;
            }
        }

        /// <summary>
        /// Callback for loaded card sprites.
        /// </summary>
        private void OnCardBackgroundLoaded(Sprite sprite)
        {
            if (_background != null)
            {
                // Unlike the card image, a null sprite is still assigned and the background
                // enabled.
                _background.sprite = sprite;
                _background.enabled = true;
            }
        }
    }
}
