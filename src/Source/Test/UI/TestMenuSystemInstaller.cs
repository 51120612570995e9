/*
 * Registers the menu test scene's services with the dependency container, using references
 * assigned in the inspector. Scene transforms and the menu camera feed a UIRootController, and
 * each sprite atlas is wrapped in its atlas type. The card and entry prefabs go to factories that
 * are built here and bound as ready instances. The menu view prefabs are instantiated in order
 * into a list, which is bound alongside TestMenuSystem; TestMenuSystem also receives the chat and
 * back buttons. All of this happens in InstallBindings, so the fields must be set in the scene
 * before it runs, because nullable references are passed on with the null-forgiving operator.
 */
using System.Collections.Generic;
using SBM.DependencyInjection.Containers;
using SBM.DependencyInjection.Installers;
using Source.Game.UI;
using Source.Game.UI.Menus;
using Source.Game.Atlases;
using Source.Game.UI.Menus.Armory;
using UnityEngine;
using UnityEngine.U2D;
using UnityEngine.UI;

namespace Source.Test.UI
{
    public sealed class TestMenuSystemInstaller : MonoInstaller
    {
        [Header("Scene References")]
        [SerializeField]
        private Transform _2dRoot;
        [SerializeField]
        private Transform _3dRoot;
        [SerializeField]
        private Transform _menusRoot;
        [SerializeField]
        private Camera _menuCamera;
        [SerializeField]
        private Button _chatButton;
        [SerializeField]
        private GameObject _backButton;
        [SerializeField]
        private CurrencyView? _currencyView;

        [Header("Sprite Atlases")]
        [SerializeField]
        private SpriteAtlas? _badgeAtlas;
        [SerializeField]
        private SpriteAtlas? _rankAtlas;
        [SerializeField]
        private SpriteAtlas? _gameplayAtlas;
        [SerializeField]
        private SpriteAtlas? _gameThumbAtlas;
        [SerializeField]
        private SpriteAtlas? _directivesAtlas;
        [SerializeField]
        private SpriteAtlas? _medalsAtlas;

        [Header("Weapon Card Factory")]
        [SerializeField]
        private WeaponCard? _weaponCardPrefab;

        [Header("Mod Entry Factory")]
        [SerializeField]
        private ModEntry? _modEntryPrefab;
        /// <summary>
        /// Each factory size field is passed unchanged as the second constructor argument of its
        /// factory; nothing here checks it, so a zero or negative value reaches the factory as is.
        /// </summary>
        [SerializeField]
        private int _modEntryFactorySize;

        [Header("Weapon Entry Factory")]
        [SerializeField]
        private WeaponEntry? _weaponEntryPrefab;
        [SerializeField]
        private int _weaponEntryFactorySize;

        [Header("Perk Entry Factory")]
        [SerializeField]
        private PerkEntry? _perkEntryPrefab;
        [SerializeField]
        private int _perkEntryFactorySize;

        [Header("Flight Suit Entry Factory")]
        [SerializeField]
        private FlightSuitEntry? _flightSuitEntryPrefab;
        [SerializeField]
        private int _flightSuitEntryFactorySize;

        [Header("Menu Screen")]
        [SerializeField]
        private List<MenuView> _menus = null!;

        public override void InstallBindings(IContainer container)
        {
            container.Bind<CurrencyView>().AsSingle(_currencyView!);

            container.BindSelf<MenuChangedSignal>();
            container.BindSelf<BountyAwardSignal>();

            // The arguments go in the order 2D root, menus root, 3D root, camera, which differs
            // from the field order above, so reordering the fields does not change this call.
            container.Bind<UIRootController>().AsSingle<UIRootController>().WithArguments(_2dRoot, _menusRoot, _3dRoot, _menuCamera);

            container.Bind<Camera>().AsSingle(_menuCamera);

            container.Bind<IRankAtlas>().AsSingle<RankAtlas>().WithArguments(_rankAtlas!);
            container.Bind<IGameModeSpriteAtlas>().AsSingle<GameModeSpriteAtlas>().WithArguments(_gameplayAtlas!  );
            container.Bind<MapThumbAtlas>().AsSingle<MapThumbAtlas>().WithArguments(_gameThumbAtlas!);
            container.Bind<IBadgeAtlas>().AsSingle<BadgeAtlas>().WithArguments(_badgeAtlas!);
            container.Bind<DirectivesAtlas>().AsSingle<DirectivesAtlas>().WithArguments(_directivesAtlas!);
            container.Bind<MedalsAtlas>().AsSingle<MedalsAtlas>().WithArguments(_medalsAtlas!);

            // Unlike the other factories, this one gets the literal size 10 rather than a
            // serialized field, so changing its size means editing this call.
            var weaponCardFactory = new WeaponCardFactory( _weaponCardPrefab!, 10 );
            container.Bind<WeaponCardFactory>().AsSingle(weaponCardFactory );

            var modEntryFactory = new ModEntryFactory(_modEntryPrefab!, _modEntryFactorySize );
            container.Bind<ModEntryFactory>().AsSingle( modEntryFactory );

            var weaponEntryFactory = new WeaponEntryFactory(_weaponEntryPrefab!, _weaponEntryFactorySize );
            container.Bind<WeaponEntryFactory>().AsSingle( weaponEntryFactory );

            var perkEntryFactory = new PerkEntryFactory(_perkEntryPrefab!, _perkEntryFactorySize );
            container.Bind<PerkEntryFactory>().AsSingle( perkEntryFactory );

            var flightSuitEntryFactory = new FlightSuitEntryFactory(_flightSuitEntryPrefab!, _flightSuitEntryFactorySize );
            container.Bind<FlightSuitEntryFactory>().AsSingle( flightSuitEntryFactory );

            container.Bind<ArmoryContext>().AsSingle<ArmoryContext>();

            int menuCount = _menus.Count;

            List<MenuView> menuScreens = new(menuCount);

            for( int i = 0; i < menuCount; ++i )
            {
                // A null entry adds a null placeholder instead of being skipped, so index i in the
                // bound list still matches index i in _menus; for example, [A, null, B] becomes
                // [copy of A, null, copy of B].
                if( _menus[i] != null ) {
                    // Instantiate creates a new copy of the view, so the bound list holds these
                    // clones rather than the objects referenced in the inspector.
                    menuScreens.Add(Instantiate(_menus[i]));
                } else {
                    menuScreens.Add(null!);
                }
            }

            container.Bind<TestMenuSystem>().AsSingle<TestMenuSystem>().WithArguments(_chatButton, _backButton).NonLazy();

            container.Bind<List<MenuView>>().AsSingle( menuScreens );
            container.BindSelf<NavigationToggleSignal>();
        }
    }
}
