/*
 * Hides its GameObject in Awake unless the serialized platform flags include the running platform.
 * Android maps to Android, iPhone and tvOS map to iOS, and everything else, the editor included,
 * maps to Desktop.
 */
using SBM;
using UnityEngine;

namespace Source.Game.UI.Menus.Settings {
    sealed class UIDisplayOption : SBMBehaviour {
        [Source.Core.Attributes.EnumFlagAttribute]
        [SerializeField]
        private SupportedPlatform _platform;

        protected override void Awake() {
            base.Awake();

            SupportedPlatform current = Application.platform == RuntimePlatform.Android ? SupportedPlatform.Android
                : Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.tvOS ? SupportedPlatform.iOS
                : SupportedPlatform.Desktop;
            if (!this._platform.HasFlag(current)) {
                this.gameObject.SetActive(false);
            }
        }
    }
}
