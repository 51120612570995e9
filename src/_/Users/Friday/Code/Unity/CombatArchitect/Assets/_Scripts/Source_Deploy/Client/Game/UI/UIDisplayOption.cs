using SBM;
using UnityEngine;

namespace Source.Game.UI.Menus.Settings {
    sealed class UIDisplayOption : SBMBehaviour {
        [Source.Core.Attributes.EnumFlagAttribute]
        [SerializeField]
        private SupportedPlatform _platform;

        protected override void Awake() {
            base.Awake();

            if (!this._platform.HasFlag(SupportedPlatform.Android)) {
                this.gameObject.SetActive(false);
            }
        }
    }
}
