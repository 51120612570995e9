/*
 * Holds one lobby slot. Display records the player, the avatar view and its visual data, and
 * writes the player's name and an empty title. ClearPlayer or OnDestroy hands the avatar back to
 * the resource service and empties the slot. The avatar visual data marks whether an avatar is
 * held, so the release happens at most once per Display.
 */
#region

using SBM;
using SBM.DependencyInjection;
using TMPro;
using Source.Core.Util;
using UnityEngine;
using Source.Game.Data;
using Source.Core.ResourceServices;
using NorviRio.Core;

#endregion

namespace Source.Game.UI.Menus.Lobby
{
    public sealed class LobbyPlayer : SBMBehaviour, IInitialize
    {
        #region Private Fields
        private Vector3 _avatarPosition;
        private MenuAvatarView _menuAvatarView;

        private AvatarVisualData _avatarVisualData;
        #endregion

        #region SerializeFields

        [SerializeField] private TextMeshProUGUI _aliasName;
        [SerializeField] private TextMeshProUGUI _playerTitle;

        [SerializeField] private Transform _avatarLocation;
        #endregion

        #region Properties
        public BasePlayerController Player { get; private set; }

        /// <summary>
        /// Valid only between Display and ClearPlayer, while an avatar view is held.
        /// </summary>
        public GameObject Avatar
        {
            get { return _menuAvatarView.gameObject; }
        }

        public Transform Position
        {
            get { return _avatarLocation; }
        }
        #endregion

        #region Injections

        /// <summary>
        /// OnDestroy sets these injected properties to null after releasing the avatar, so the
        /// release must come first.
        /// </summary>
        [Inject]
        private IResourceService ResourcesService { get; set; }

        [Inject]
        private CustomColors CustomColors { get; set; }
        #endregion

        protected override void Awake()
        {
            base.Awake();
        }

        #region IInitialize

        public void Initialize()
        {

        }

        #endregion

        #region OnDestroy

        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (_avatarVisualData != null)
            {
                ResourcesService.ReleaseAsset(_avatarVisualData.MenuPrefab, _menuAvatarView);
            }
            Player = null;
            _menuAvatarView = null;
            _avatarVisualData = null;
            ResourcesService = null;
            CustomColors = null;
        }

        #endregion

        public void Display(BasePlayerController player, MenuAvatarView avatar, AvatarVisualData avatarVisualData)
        {
            Player = player;
            _menuAvatarView = avatar;
            _avatarVisualData = avatarVisualData;

            _aliasName.enabled = true;
            _aliasName.text = Player.Name;
            // The local owner's name is yellow; every other player's is white.
            _aliasName.color = Player.IsOwner ? CustomColors.Yellow : CustomColors.White;

            _playerTitle.enabled = true;
            _playerTitle.text = string.Empty;
        }

        /// <summary>
        /// Unlike OnDestroy, this keeps the service references, so a later Display can fill the
        /// slot again.
        /// </summary>
        internal void ClearPlayer()
        {
            if (_avatarVisualData != null)
            {
                ResourcesService.ReleaseAsset(_avatarVisualData.MenuPrefab, _menuAvatarView);
            }
            Player = null;
            _menuAvatarView = null;
            _avatarVisualData = null;
            _aliasName.text = string.Empty;
            _playerTitle.text = string.Empty;
        }
    }
}
