using SBM.DependencyInjection;
using Source.Core.Caches;
using UnityEngine;

namespace Source.Game.UI.Menus.Clan
{
    /// <summary>
    /// The Clan screen: the clans to join while the player has none, else the player's clan with its roster (or the
    /// clan the screen was opened with, a deep link's).
    /// </summary>
    public sealed class ClanMenu : MenuView
    {
        [Inject] private IPlayerCache PlayerCache { get; set; }

        [SerializeField] private ClanJoin _clanJoin;
        [SerializeField] private ClanRoster _clanRoster;

        protected override void OnDestroy()
        {
            base.OnDestroy();

            PlayerCache = null;
        }

        protected override void OnMenuTransitionIn(object menuContext)
        {
            base.OnMenuTransitionIn(menuContext);

            int clanID = menuContext != null ? (int)menuContext : PlayerCache.UserData.Profile.ClanID;

            _clanJoin.gameObject.SetActive(clanID == 0);
            _clanRoster.gameObject.SetActive(clanID != 0);

            if (clanID == 0)
            {
                _clanJoin.Populate();
            }
            else
            {
                _clanRoster.Populate(clanID);
            }
        }
    }
}
