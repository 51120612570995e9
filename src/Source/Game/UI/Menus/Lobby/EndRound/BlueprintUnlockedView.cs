/*
 * Shows a newly unlocked weapon blueprint: a primary or secondary label, the blueprint's name and
 * a card sprite loaded through the visual data service. Both services arrive through injected
 * setters, and Populate calls the visual data service directly, so Populate has to run after
 * injection. The sprite that arrives is kept so that OnDestroy can hand it back to the service
 * together with the visual data it was loaded for.
 */
using Source.Core.ResourceServices;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Game.Data;
using SBM;
using SBM.DependencyInjection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.Menus.Lobby.EndRound
{
    public sealed class BlueprintUnlockedView : SBMBehaviour
    {
        private const string PrimaryWeapon = "Primary Weapon";
        private const string SecondaryWeapon = "Secondary Weapon";

        [SerializeField] private TMP_Text _weaponTypeText = null;
        [SerializeField] private TMP_Text _weaponText = null;
        [SerializeField] private Image _blueprintImage = null; //Texture holder

        private IDataService _dataService = null;
        private IVisualDataService _visualDataService = null;
        private WeaponVisualData _weaponVisualData = null;
        private Sprite _blueprintSprite = null;

        [Inject]
        public IDataService DataService
        {
            set => _dataService = value;
        }

        [Inject]
        public IVisualDataService VisualDataService
        {
            set => _visualDataService = value;
        }


        protected override void Awake()
        {
            base.Awake();

            if (_weaponTypeText == null)
            {
                LogError("_weaponTypeText is null!");
            }

            if (_weaponText == null)
            {
                LogError("_weaponText is null!");
            }

            if (_blueprintImage == null)
            {
                LogError("_blueprintImage is null!");
            }
        }

        /// <summary>
        /// Initialize only logs when the data service was not injected; it does not set anything
        /// up.
        /// </summary>
        public void Initialize()
        {
            if (_dataService == null)
            {
                LogError("_dataService is null!");
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // The sprite is released only if Populate fetched visual data. If the load callback
            // has not run yet, the sprite passed here is still null.
            if (_weaponVisualData != null)
            {
                _visualDataService.ReleaseCardSprite(_weaponVisualData, _blueprintSprite);
            }

            _dataService = null;
            _visualDataService = null;
        }

        /// <summary>
        /// Both arguments are required; if either is null the view keeps whatever it showed before.
        /// </summary>
        public void Populate(WeaponType blueprintWeapon, Weapon baseWeapon)
        {
            if (blueprintWeapon != null && baseWeapon != null)
            {
                // The visual data is looked up by the base weapon's ID, while the label and name
                // come from the blueprint WeaponType.
                _weaponVisualData = _visualDataService.GetWeapon(baseWeapon.ID);

                if (_weaponTypeText != null)
                {
                    _weaponTypeText.text = blueprintWeapon.IsPrimary ? PrimaryWeapon : SecondaryWeapon;
                }

                if (_weaponText != null)
                {
                    _weaponText.text = blueprintWeapon.Name;
                }

                // The sprite arrives through OnSnapLoaded, which may run after this method has
                // returned.
                _visualDataService.GetCardSprite(_weaponVisualData, OnSnapLoaded);
            }
        }

        private void OnSnapLoaded(Sprite sprite)
        {
            _blueprintSprite = sprite;

            if (_blueprintImage != null)
            {
                _blueprintImage.sprite = _blueprintSprite;
            }
        }
    }
}
