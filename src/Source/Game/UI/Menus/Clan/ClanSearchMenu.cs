/*
 * Menu view that, on Awake, instantiates the clan search prefab once under its content transform
 * and keeps no reference to the copy.
 */
using UnityEngine;

namespace Source.Game.UI.Menus.Clan
{
    public sealed class ClanSearchMenu : MenuView
    {
        [SerializeField] private GameObject _clanSearchPrefab;
        [SerializeField] private Transform _content;

        protected override void Awake()
        {
            base.Awake();

            Instantiate(_clanSearchPrefab, _content);
        }
    }
}
