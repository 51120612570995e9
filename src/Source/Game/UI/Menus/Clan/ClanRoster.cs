/*
 * Shows one clan and the buttons that fit the player's relation to it. Populate records the clan
 * ID and, once Initialize has run, asks RemoteCache for the clan with its members. OnClanReceived
 * ignores answers for another ID, fills the texts, tag and roster list, then calls
 * PopulateActions. Join and request share one handler, whose answer either refetches the clan
 * (open) or hides the request button (invite-only). RemoteCache's join and leave events recompute
 * the buttons from the cached clan.
 */
using System.Collections.Generic;
using SBM;
using SBM.DependencyInjection;
using Source.Core.Caches;
using Source.Core.Overlays;
using Source.Core.Util;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Core.WebServices.Responses;
using Source.Game.Atlases;
using Source.Game.UI.Signals;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.Menus.Clan
{
    /// <summary>
    /// A clan's page: its name, motto and tag over the list of its members. Populate fetches the clan with its
    /// members (from the cache while it is fresh) and fills the page, with what the player can do there: join an open
    /// clan or ask to join an invite-only one (while in no clan), leave it (a member) or edit it (the owner).
    /// </summary>
    public sealed class ClanRoster : SBMBehaviour, IInitialize
    {
        [Inject] private RemoteCache RemoteCache { get; set; }
        [Inject] private ClanAtlas ClanAtlas { get; set; }
        [Inject] private CustomColors CustomColors { get; set; }
        [Inject] private BlockingMessage Message { get; set; }
        [Inject] private IMessageBox MessageBox { get; set; }
        [Inject] private IClientAPIService APIService { get; set; }
        [Inject] private IPlayerCache PlayerCache { get; set; }
        [Inject] private RequestActiveMenuSignal RequestActiveMenuSignal { get; set; }

        [SerializeField] private ClanRosterList _rosterList;
        [SerializeField] private TMP_Text _nameText;
        [SerializeField] private TMP_Text _mottoText;
        [SerializeField] private ClanTag _clanTag;
        [SerializeField] private PressedButton _joinButton;
        [SerializeField] private PressedButton _requestButton;
        [SerializeField] private PressedButton _leaveButton;
        [SerializeField] private PressedButton _editButton;

        /// <summary>
        /// The clan asked for last; answers for any other ID are dropped.
        /// </summary>
        private int _clanID;
        /// <summary>
        /// Set by Initialize; until then Populate only records the ID, as the injected services may
        /// not be there yet.
        /// </summary>
        private bool _initialized;
        /// <summary>
        /// The clan last shown; null until a matching answer arrives, and the button handlers do
        /// nothing while it is null.
        /// </summary>
        private ClanData _clan;

        protected override void Awake()
        {
            base.Awake();

            if (_joinButton != null)
            {
                _joinButton.onClick.AddListener(OnJoinPressed);
            }

            if (_requestButton != null)
            {
                // Request uses the same handler as join; OnJoinResponse tells them apart by the
                // clan's type.
                _requestButton.onClick.AddListener(OnJoinPressed);
            }

            if (_leaveButton != null)
            {
                _leaveButton.onClick.AddListener(OnLeavePressed);
            }

            if (_editButton != null)
            {
                _editButton.onClick.AddListener(OnEditPressed);
            }
        }

        public void Initialize()
        {
            _initialized = true;
            RemoteCache.ClanJoined += OnMembershipChanged;
            RemoteCache.ClanLeft += OnMembershipChanged;

            // A Populate that came before injection gets its request sent now.
            if (_clanID != 0)
            {
                RequestClan();
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (_joinButton != null)
            {
                _joinButton.onClick.RemoveListener(OnJoinPressed);
            }

            if (_requestButton != null)
            {
                _requestButton.onClick.RemoveListener(OnJoinPressed);
            }

            if (_leaveButton != null)
            {
                _leaveButton.onClick.RemoveListener(OnLeavePressed);
            }

            if (_editButton != null)
            {
                _editButton.onClick.RemoveListener(OnEditPressed);
            }

            // Guarded because the injected cache can be missing, e.g. when the object is destroyed
            // before injection.
            if (RemoteCache != null)
            {
                RemoteCache.ClanJoined -= OnMembershipChanged;
                RemoteCache.ClanLeft -= OnMembershipChanged;
            }

            RemoteCache = null;
            ClanAtlas = null;
            CustomColors = null;
            Message = null;
            MessageBox = null;
            APIService = null;
            PlayerCache = null;
            RequestActiveMenuSignal = null;
        }

        /// <summary>
        /// Shows the clan with the given ID; before injection, the request waits for Initialize.
        /// </summary>
        public void Populate(int clanID)
        {
            _clanID = clanID;

            if (_initialized)
            {
                RequestClan();
            }
        }

        private void RequestClan()
        {
            if (RemoteCache == null)
            {
                LogError("RemoteCache not injected! GameObject: {0}", name);
                return;
            }

            RemoteCache.RequestFullClanWithMembers(_clanID, OnClanReceived);
        }

        private void OnClanReceived(RemoteClanData data)
        {
            if (data == null || data.Clan == null)
            {
                Message?.Display("Could not retrieve the clan", 1.5f);
                return;
            }

            // E.g. Populate(5), then Populate(7) before clan 5's answer arrives: that answer is
            // dropped and the page waits for clan 7.
            if (data.Clan.ClanID != _clanID)
            {
                return;
            }

            if (_nameText != null)
            {
                _nameText.text = data.Clan.Name;
            }

            if (_mottoText != null)
            {
                _mottoText.text = data.Clan.Motto;
            }

            if (_clanTag != null)
            {
                _clanTag.Populate(ClanAtlas, CustomColors, data.Clan);
            }

            if (_rosterList != null)
            {
                // The roster list gets its own copy of the member IDs.
                _rosterList.Populate(data.Clan, new List<int>(data.Members));
            }

            _clan = data.Clan;
            PopulateActions(data);
        }

        /// <summary>
        /// Shows only what the player can do here: a player in no clan joins an open clan or asks an invite-only one (once,
        /// with the valor it asks for), a member leaves, the owner edits.
        /// </summary>
        private void PopulateActions(RemoteClanData data)
        {
            ProfileData player = PlayerCache?.UserData?.Profile;
            // A player already in any clan can't join; e.g. Valor 900 against MinValor 1000 shows
            // neither join nor request.
            bool isMember = player != null && data.Members.Contains(player.UserID);
            bool canJoin = player != null && !isMember && player.ClanID == 0 && player.Valor >= data.Clan.MinValor;
            // A pending member request for this clan hides the request button, so the player asks
            // only once.
            bool hasRequested = RemoteCache.GetMessageFromClanOfType(data.Clan.ClanID, InviteType.MemberRequestSent) != null;

            Show(_joinButton, canJoin && data.Clan.ClanType == ClanType.Open);
            Show(_requestButton, canJoin && data.Clan.ClanType == ClanType.InviteOnly && !hasRequested);
            Show(_leaveButton, isMember);
            // Only a member who is also the owner sees edit; isMember being true already means
            // player is not null.
            Show(_editButton, isMember && data.Clan.OwnerID == player.UserID);
        }

        /// <summary>
        /// The player joined a clan or left theirs (or was kicked): what the player can do here changes.
        /// </summary>
        private void OnMembershipChanged()
        {
            if (_clan != null)
            {
                // Rebuilds the buttons from the cached clan without a new request, so membership
                // is as the cache last had it.
                PopulateActions(RemoteCache.GetClan(_clanID));
            }
        }

        private static void Show(PressedButton button, bool visible)
        {
            if (button != null)
            {
                button.gameObject.SetActive(visible);
            }
        }

        private void OnJoinPressed()
        {
            if (_clan != null)
            {
                APIService.JoinClan(_clan.ClanID, OnJoinResponse);
            }
        }

        private void OnJoinResponse(Response response)
        {
            if (!response.Success)
            {
                Message?.DisplayServerError(response);
            }
            else if (_clan != null && _clan.ClanType == ClanType.Open)
            {
                // An open clan admits at once, so the page is refetched to list the player and
                // swap the buttons.
                RefreshClan();
            }
            else
            {
                // For an invite-only clan only a request was sent, so the button is hidden until
                // the page is rebuilt.
                Show(_requestButton, false);
                Message?.Display("Request to join sent", 1.5f);
            }
        }

        private void OnLeavePressed()
        {
            if (MessageBox != null && _clan != null)
            {
                string message = $"Are you sure you want to leave {_clan.Name}?";

                // Only the confirm callback leaves; cancelling does nothing.
                MessageBox.Show("LEAVE", message, MessageBoxType.ConfirmCancelX, "CONFIRM", "CANCEL", () =>
                {
                    RemoteCache.LeaveClan(OnLeaveResponse);
                });
            }
        }

        private void OnLeaveResponse(Response response)
        {
            if (response.Success)
            {
                RefreshClan();
            }
            else
            {
                Message?.DisplayServerError(response);
            }
        }

        private void OnEditPressed()
        {
            if (_clan != null)
            {
                RequestActiveMenuSignal?.Fire(ScreenTransitionType.Push, ScreenId.ClanEdit, true, new ClanEditContext(_clan));
            }
        }

        /// <summary>
        /// The clan as the server has it now that the player joined or left.
        /// </summary>
        private void RefreshClan()
        {
            // Marks the cached clan stale so the following request doesn't answer with the
            // membership from before the change; with nothing cached, the request goes out anyway.
            RemoteCache.GetClan(_clanID)?.ForceStale();
            RequestClan();
        }
    }
}
