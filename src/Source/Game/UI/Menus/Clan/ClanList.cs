/*
 * Fills a scrolling list with one entry per clan and sends each entry's view button to the
 * ClanRoster screen. Entries come from a MaximizableList built in Initialize, so Populate does
 * nothing before Initialize has run. Every Populate first clears the previous entries and unhooks
 * their handlers.
 */
using SBM;
using SBM.DependencyInjection;
using Source.Core.Caches;
using Source.Core.WebServices.Data;
using Source.Game.Atlases;
using Source.Game.UI.Signals;
using UnityEngine;

namespace Source.Game.UI.Menus.Clan
{
    /// <summary>
    /// A ranked list of clans (search results, suggestions, the clan leaderboard); viewing a clan opens its roster.
    /// </summary>
    public sealed class ClanList : SBMBehaviour, IInitialize
    {
        [Inject] private ClanEntryFactory ClanEntryFactory { get; set; }
        [Inject] private ClanAtlas ClanAtlas { get; set; }
        [Inject] private IPlayerCache PlayerCache { get; set; }
        [Inject] private RequestActiveMenuSignal RequestActiveMenuSignal { get; set; }

        [SerializeField] private Transform _scrollContents;

        private MaximizableList<ClanEntry> _entries;

        public void Initialize()
        {
            _entries = new MaximizableList<ClanEntry>(_logger, _scrollContents, ClanEntryFactory);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            Clear();

            ClanEntryFactory = null;
            ClanAtlas = null;
            PlayerCache = null;
            RequestActiveMenuSignal = null;
        }

        public void Populate(ClanData[] clans)
        {
            Clear();

            if (clans == null || _entries == null)
            {
                return;
            }

            // 0 when any link to the profile is missing, which marks no entry as the player's
            // clan.
            int localClanID = PlayerCache?.UserData?.Profile?.ClanID ?? 0;

            for (int i = 0; i < clans.Length; i++)
            {
                if (clans[i] == null)
                {
                    continue;
                }

                ClanEntry entry = _entries.Spawn();
                entry.ViewClanPressed += OnViewClanPressed;
                // The rank is the array position plus one, so skipped null clans leave gaps: [A,
                // null, B] ranks A first and B third.
                entry.Populate(ClanAtlas, clans[i], i + 1, localClanID != 0 && clans[i].ClanID == localClanID);
            }
        }

        private void Clear()
        {
            if (_entries == null)
            {
                return;
            }

            for (int i = 0; i < _entries.Count; i++)
            {
                // Handlers come off before the entries go, so a cleared entry no longer opens a
                // roster through this list.
                _entries[i].ViewClanPressed -= OnViewClanPressed;
            }

            _entries.Clear();
        }

        private void OnViewClanPressed(ClanEntry entry)
        {
            if (entry.ClanData != null)
            {
                // The clan ID goes along as the menu context of the pushed roster screen; an entry
                // without data does nothing.
                RequestActiveMenuSignal?.Fire(ScreenTransitionType.Push, ScreenId.ClanRoster, true, entry.ClanData.ClanID);
            }
        }
    }
}
