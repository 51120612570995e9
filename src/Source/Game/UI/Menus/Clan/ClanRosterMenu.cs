using UnityEngine;

namespace Source.Game.UI.Menus.Clan
{
    public sealed class ClanRosterMenu : MenuView
    {
        private ClanRoster _clanRoster;

        [SerializeField] private ClanRoster _clanRosterPrefab;
        [SerializeField] private Transform _content;

        protected override void Awake()
        {
            base.Awake();

            _clanRoster = Instantiate(_clanRosterPrefab, _content);
        }

        protected override void OnMenuTransitionIn(object menuContext)
        {
            if (menuContext != null)
            {
                // Seems like you can only specific the open context type since they have no kind of backcheck that it's the right type
                _clanRoster.Populate((int)menuContext);
            }
            else
            {
                LogError("Menu Roster must be opened with a clan context");
            }
        }
    }
}
