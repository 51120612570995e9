/*
 * Keeps at most one menu open by instantiating copies of serialized prefabs. Awake indexes the
 * prefabs by their concrete type. Open looks up the prefab, closes the current menu, instantiates
 * the copy under the root, and fires the opened signal. Close fires the closed signal and destroys
 * the current menu. Initialize hooks two automatic closes: a reload to Home and a load of the
 * Gameplay scene. Dispose unhooks them.
 */
using SBM;
using SBM.DependencyInjection;
using Source.Core.Connectivity;
using Source.Core.Scenes;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Source.Game.UI.OtherMenus
{
    public sealed class OtherMenuSystem : SBMBehaviour, IInitialize, IDisposable
    {
        [SerializeField]
        Transform _rootTransform = null;

        [SerializeField]
        OtherMenu[] _menus = null;

        /// <summary>
        /// Keyed by exact runtime type, so Open must be called with the menu's concrete class; a
        /// base type finds nothing. Add throws if two prefabs share a type.
        /// </summary>
        Dictionary< Type, OtherMenu > _menuLookup = null;

        [Inject]
        OtherMenuOpenedSignal OtherMenuOpenedSignal { get; set; }

        [Inject]
        OtherMenuClosedSignal OtherMenuClosedSignal { get; set; }

        [Inject]
        ApplicationReloadSignal ApplicationReloadSignal { get; set; }

        [Inject]
        ISceneLoader SceneLoader { get; set; }

        public OtherMenu OpenMenu
        {
            get;
            private set;
        }

        protected override void Awake()
        {
            base.Awake();

            _menuLookup = new Dictionary< Type, OtherMenu >();

            for(int i = 0; i < _menus.Length; ++i)
            {
                OtherMenu otherMenu = _menus[i].GetComponent< OtherMenu >();

                // Prefab entries with no OtherMenu component are skipped.
                if(otherMenu != null)
                {
                    _menuLookup.Add( otherMenu.GetType(), _menus[i] );
                }
            }
        }

        public void Initialize()
        {
            ApplicationReloadSignal?.Register(OnApplicationReloaded);
            if (SceneLoader != null)
            {
                SceneLoader.SceneLoaded += OnSceneLoaded;
            }
        }

        public void Dispose()
        {
            ApplicationReloadSignal?.UnRegister(OnApplicationReloaded);
            if (SceneLoader != null)
            {
                SceneLoader.SceneLoaded -= OnSceneLoaded;
            }
        }

        public T Open< T >() where T : OtherMenu
        {
            T resultMenu = GetPrefab< T >();
            T instance = null;

            if(resultMenu != null)
            {
                // The previous menu closes first, so its closed signal fires before the new menu's
                // opened signal.
                Close();

                instance = GameObject.Instantiate( resultMenu, _rootTransform );
                // Index 0 puts the new menu first among the root's children, so later siblings
                // draw over it.
                instance.Transform.SetSiblingIndex( 0 );
                OpenMenu = instance;

                OtherMenuOpenedSignal?.Fire( typeof( T ) );
            }
            else
            {
                this.LogError( "Could not find menu: " + typeof( T ) );
            }

            // Null when no prefab of that type is registered.
            return instance;
        }

        public void Close()
        {
            OtherMenu closed = OpenMenu;
            // OpenMenu is cleared before the signal fires, so listeners see no open menu and a
            // nested Close does nothing.
            OpenMenu = null;
            if(closed != null)
            {
                OtherMenuClosedSignal?.Fire( closed.GetType() );

                // Unity destroys the object at the end of the frame, not right away.
                GameObject.Destroy( closed.gameObject );
            }
        }

        T GetPrefab< T >() where T : OtherMenu
        {
            T result = null;

            if(_menuLookup.ContainsKey( typeof( T ) ) )
            {
                OtherMenu otherMenu = _menuLookup[ typeof( T ) ];
                T castedOtherMenu = otherMenu as T;

                result = castedOtherMenu;
            }

            return result;
        }

        void OnApplicationReloaded(SceneLocation sceneLocation)
        {
            if(sceneLocation == SceneLocation.Home)
            {
                Close();
            }
        }

        void OnSceneLoaded(string oldScene, string newScene)
        {
            if (newScene == SceneNames.Gameplay)
            {
                Close();
            }
        }
    }
}
