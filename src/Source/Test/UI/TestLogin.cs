/*
 * On Unity's Start, opens the DORLANIXUpsell menu through the injected OtherMenuSystem, but only
 * when _startLogin is ticked and the system was injected. Dispose drops the reference.
 */
using System;
using UnityEngine;
using Source.Game.UI;
using Source.Game.UI.Login;
using Source.Game.UI.OtherMenus;
using SBM;
using SBM.DependencyInjection;

namespace Source.Test.UI
{
    public sealed class TestLogin : SBMBehaviour, IDisposable
    {
        [SerializeField]
        private bool _startLogin;

        private OtherMenuSystem _otherMenuSystem;

        [Inject]
        private OtherMenuSystem OtherMenuSystem
        {
            set { _otherMenuSystem = value; }
        }

        public void Start()
        {
            if(_otherMenuSystem != null && _startLogin)
            {
                _otherMenuSystem.Open<DORLANIXUpsell>();
            }
        }

        public void Dispose()
        {
            _otherMenuSystem = null;
        }
    }
}
