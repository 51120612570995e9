/*
 * Base class for menus managed by OtherMenuSystem. The system arrives by injection, and Open and
 * Close forward to it. Close acts only when this instance is the system's open menu, so a menu
 * that is no longer current cannot close its replacement.
 */
using SBM;
using SBM.DependencyInjection;
using System;
using UnityEngine;

namespace Source.Game.UI.OtherMenus
{
    public abstract class OtherMenu : SBMBehaviour, IInitialize, IDisposable
    {
        protected OtherMenuSystem _otherMenuSystem = null;

        [Inject]
        protected OtherMenuSystem OtherMenuSystem
        {
            set
            {
                _otherMenuSystem = value;
            }
        }

        public virtual void Initialize()
        {
        }

        public virtual void Dispose()
        {
            _otherMenuSystem = null;
        }

        protected void Open< T >() where T : OtherMenu
        {
            _otherMenuSystem.Open< T >();
        }

        protected virtual void Close()
        {
            if(_otherMenuSystem.OpenMenu == this)
            {
                _otherMenuSystem.Close();
            }
        }
    }
}
