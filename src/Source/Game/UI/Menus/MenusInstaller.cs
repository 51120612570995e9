/*
 * Registers the menu scene's dependencies with the injection container: scene objects, menu
 * signals, the UI root controller, sprite atlas wrappers, one entry factory per list type built
 * from a prefab and a size, the menu screens and the MenuController. InstallBindings clones every
 * configured menu screen before binding the list, so the container hands out scene copies rather
 * than the prefab assets. Each factory and wrapper receives its constructor arguments through
 * WithArguments, and everything is bound as a single instance.
 */
using Source.Core.Audio;
using Source.Game.Atlases;
using Source.Game.UI;
using Source.Game.UI.Menus;
using Source.Game.UI.Menus.Armory;
using Source.Game.UI.Menus.Challenges;
using Source.Game.UI.Menus.Store;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.U2D;
using UnityEngine.UI;
using SBM.DependencyInjection.Installers;
using SBM.DependencyInjection.Containers;
using Source.Game.UI.Signals;
using Source.Game.UI.Menus.Leaderboard;

namespace Source.Game.UI.Menus
{
    public sealed class MenusInstaller : MonoInstaller
    {
        [Header("Scene References")]
        [SerializeField] private Transform _2dRoot;
        [SerializeField] private Transform _3dRoot;
        [SerializeField] private Transform _menusRoot;
        [SerializeField] private Camera _menuCamera;
        [SerializeField] private Button _chatButton;
        [SerializeField] private GameObject _backButton;
        [SerializeField] private CurrencyView _currencyView;
        [SerializeField] private AudioEvent _navForwardAudioEvent;
        [SerializeField] private AudioEvent _navBackAudioEvent;
        [SerializeField] private AudioEvent _navUpAudioEvent;
        [SerializeField] private AudioEvent _navDownAudioEvent;

        [Header("Sprite Atlases")]
        [SerializeField] private SpriteAtlas _gameThumbAtlas;
        [SerializeField] private SpriteAtlas _directivesAtlas;
        [SerializeField] private SpriteAtlas _challengesAtlas;

        [Header("Weapon Card Factory")]
        [SerializeField] private WeaponCard _weaponCardPrefab;
        /// <summary>
        /// Only the weapon card factory has a non-zero default size; every other factory size
        /// defaults to 0 unless set in the Inspector.
        /// </summary>
        [SerializeField] private int _weaponCardFactorySize = 2;

        [Header("Mod Entry Factory")]
        [SerializeField] private ModEntry _modEntryPrefab;
        [SerializeField] private int _modEntryFactorySize;

        [Header("Weapon Entry Factory")]
        [SerializeField] private WeaponEntry _weaponEntryPrefab;
        [SerializeField] private int _weaponEntryFactorySize;

        [Header("Perk Entry Factory")]
        [SerializeField] private PerkEntry _perkEntryPrefab;
        [SerializeField] private int _perkEntryFactorySize;

        [Header("Flight Suit Entry Factory")]
        [SerializeField] private FlightSuitEntry _flightSuitEntryPrefab;
        [SerializeField] private int _flightSuitEntryFactorySize;

        [Header("Medal Entry Factory")]
        [SerializeField] private Medals.MedalEntry _medalEntryPrefab;
        [SerializeField] private int _medalEntryFactorySize;

        [Header("Badge Entry Factory")]
        [SerializeField] private Badges.BadgeEntry _badgeEntryPrefab;
        [SerializeField] private int _badgeEntryFactorySize;

        [Header("Challenge Entry Factory")]
        [SerializeField] private ChallengeEntry _challengeEntry;
        [SerializeField] private int _challengeEntryFactorySize;

        [Header("Store Entry Factory")]
        [SerializeField] private StoreEntry _storeEntryPrefab;
        [SerializeField] private int _storeEntryFactorySize;

        [Header("Store Category View Factory")]
        [SerializeField] private StoreCategoryView _storeCategoryViewPrefab;
        [SerializeField] private int _storeCategoryViewFactorySize;

        [Header("Menu Screen")]
        [SerializeField] private List<MenuView> _menus;

        [Header("Leaderboard")]
        [SerializeField] private LeaderboardPlayerEntry _leaderboardPlayerEntry;

        /// <summary>
        /// Setup the bindings for the dependency injection container.
        /// </summary>
        /// <param name="container"></param>
        public override void InstallBindings(IContainer container)
        {
            // Existing scene objects are bound as the single instance directly, while the other
            // AsSingle bindings below pass constructor arguments with WithArguments instead.
            container.Bind<CurrencyView>().AsSingle<CurrencyView>(_currencyView);

            // Signal types are bound to themselves with no arguments or scene references;
            // MenuChangedSignal is the type MenusNavButton injects.
            container.BindSelf<MenuChangedSignal>();
            container.BindSelf<PostMenuChangedSignal>();
            container.BindSelf<BountyAwardSignal>();

            // The UI root controller gets the 2D, menus and 3D roots plus the menu camera; the
            // same camera is also bound on its own below, so classes can inject Camera directly.
            container.Bind<UIRootController>()
                .AsSingle<UIRootController>()
                .WithArguments(_2dRoot, _menusRoot, _3dRoot, _menuCamera);

            container.Bind<Camera>()
               .AsSingle<Camera>(_menuCamera);

            // Each atlas wrapper is given its serialized SpriteAtlas as its only constructor
            // argument.
            container.Bind<MapThumbAtlas>()
                .AsSingle<MapThumbAtlas>()
                .WithArguments(_gameThumbAtlas);

            container.Bind<DirectivesAtlas>()
                .AsSingle<DirectivesAtlas>()
                .WithArguments(_directivesAtlas);

            container.Bind<ChallengesAtlas>()
                .AsSingle<ChallengesAtlas>()
                .WithArguments(_challengesAtlas);

            // Factories take their prefab first and size second; a size of 0 is passed through
            // unchanged.
            container.Bind<WeaponCardFactory>()
                .AsSingle<WeaponCardFactory>()
                .WithArguments(_weaponCardPrefab, _weaponCardFactorySize);

            container.Bind<ModEntryFactory>()
                .AsSingle<ModEntryFactory>()
                .WithArguments(_modEntryPrefab, _modEntryFactorySize);

            container.Bind<WeaponEntryFactory>()
                .AsSingle<WeaponEntryFactory>()
                .WithArguments(_weaponEntryPrefab, _weaponEntryFactorySize);

            container.Bind<PerkEntryFactory>()
                .AsSingle<PerkEntryFactory>()
                .WithArguments(_perkEntryPrefab, _perkEntryFactorySize);

            container.Bind<FlightSuitEntryFactory>()
                .AsSingle<FlightSuitEntryFactory>()
                .WithArguments(_flightSuitEntryPrefab, _flightSuitEntryFactorySize);

            container.Bind<Medals.MedalEntryFactory>()
                .AsSingle<Medals.MedalEntryFactory>()
                .WithArguments(_medalEntryPrefab, _medalEntryFactorySize);

            container.Bind<Badges.BadgeEntryFactory>()
                .AsSingle<Badges.BadgeEntryFactory>()
                .WithArguments(_badgeEntryPrefab, _badgeEntryFactorySize);

            // The leaderboard factory's size is fixed at 0 here rather than read from a serialized
            // field like the others.
            container.Bind<LeaderboardPlayerEntryFactory>()
                .AsSingle<LeaderboardPlayerEntryFactory>()
                .WithArguments(_leaderboardPlayerEntry, 0);

            container.Bind<ChallengeEntryFactory>()
                .AsSingle<ChallengeEntryFactory>()
                .WithArguments(_challengeEntry, _challengeEntryFactorySize);

            container.Bind<StoreEntryFactory>()
                .AsSingle<StoreEntryFactory>()
                .WithArguments(_storeEntryPrefab, _storeEntryFactorySize);

            container.Bind<StoreCategoryViewFactory>()
                .AsSingle<StoreCategoryViewFactory>()
                .WithArguments(_storeCategoryViewPrefab, _storeCategoryViewFactorySize);

            // Menu screens are cloned with Instantiate during binding, so the List<MenuView> bound
            // later holds these copies and each run of InstallBindings makes a fresh set.
            int count = _menus.Count;
            List<MenuView> menus = new(count);
            for (int i = 0; i < count; i++)
            {
                if (_menus[i] != null)
                {
                    menus.Add(Instantiate(_menus[i]));
                }
                else
                {
                    // Null slots are kept as null rather than skipped so positions match the
                    // serialized list; for example [A, null, B] becomes [A clone, null, B clone],
                    // still three entries.
                    menus.Add(null);
                }
            }

            // NonLazy marks the controller for creation when the container is built rather than on
            // first request; it gets the chat and back buttons and the four navigation audio
            // events as arguments.
            container.Bind<MenuController>()
                .AsSingle<MenuController>()
                .WithArguments(_chatButton, _backButton, _navForwardAudioEvent, _navBackAudioEvent, _navUpAudioEvent, _navDownAudioEvent)
                .NonLazy();

            // The cloned list is bound as the single List<MenuView> instance, shared by anything
            // that injects it.
            container.Bind<List<MenuView>>().AsSingle<List<MenuView>>(menus);
        }
    }
}
