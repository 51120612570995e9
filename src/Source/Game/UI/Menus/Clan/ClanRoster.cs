using System.Collections.Generic;
using SBM;
using SBM.DependencyInjection;
using Source.Core.Caches;
using Source.Core.Util;
using Source.Game.Atlases;
using TMPro;
using UnityEngine;

namespace Source.Game.UI.Menus.Clan
{
    /// <summary>
    /// A clan's page: its name, motto and tag over the list of its members. Populate fetches the clan with its
    /// members (from the cache while it is fresh) and fills the page.
    /// </summary>
    public sealed class ClanRoster : SBMBehaviour, IInitialize
    {
        [Inject] private RemoteCache RemoteCache { get; set; }
        [Inject] private ClanAtlas ClanAtlas { get; set; }
        [Inject] private CustomColors CustomColors { get; set; }
        [Inject] private BlockingMessage Message { get; set; }

        [SerializeField] private ClanRosterList _rosterList;
        [SerializeField] private TMP_Text _nameText;
        [SerializeField] private TMP_Text _mottoText;
        [SerializeField] private ClanTag _clanTag;

        private int _clanID;
        private bool _initialized;

        public void Initialize()
        {
            _initialized = true;

            if (_clanID != 0)
            {
                RequestClan();
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            RemoteCache = null;
            ClanAtlas = null;
            CustomColors = null;
            Message = null;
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
                _rosterList.Populate(data.Clan, new List<int>(data.Members));
            }
        }
    }
}
