/*
 * Serializable default controller bindings. Game actions map fire and jetpack to trigger axes and
 * the other actions to buttons, while menu actions map accept and cancel. ControllerMappings wraps
 * one of each, and ControllerInput reads fire, jetpack, switch, dodge, menu, perk and accept from
 * it.
 */
using UnityEngine;

namespace Source.Game.InputDevices
{
    [System.Serializable]
    public sealed class ControllerMappings
    {
        [SerializeField]
        private GameActionMap _gameActionMap;

        [SerializeField]
        private MenuActioMap _menuActionMap;
        /// <summary>
        /// Creates both maps, so a new instance holds the built-in defaults rather than nulls.
        /// </summary>
        public ControllerMappings()
        {
            _gameActionMap = new GameActionMap();
            _menuActionMap = new MenuActioMap();
        }

        public GameActionMap GameInput => _gameActionMap;

        public MenuActioMap MenuInput => _menuActionMap;
    }

    [System.Serializable]
    public class GameActionMap
    {
        [SerializeField]
        private CAxis _fire = CAxis.RT;

        [SerializeField]
        private CAxis _jeptpack = CAxis.LT;

        [SerializeField]
        private CButton _switchWeapons = CButton.RB;

        [SerializeField]
        private CButton _dodge = CButton.LB;

        [SerializeField]
        private CButton _menuSelect = CButton.Start;

        [SerializeField]
        private CButton _usePerk = CButton.Y;

        public CAxis Fire => _fire;

        public CAxis JetPack => _jeptpack;

        public CButton SwitchWeapons => _switchWeapons;

        public CButton Dodge => _dodge;

        public CButton MenuSelect => _menuSelect;

        public CButton UsePerk => _usePerk;
    }

    [System.Serializable]
    public class MenuActioMap
    {
        [SerializeField]
        private CButton _accept;

        [SerializeField]
        private CButton _cancel = CButton.B;

        public CButton Accept => _accept;

        public CButton Cancel => _cancel;
    }
}
