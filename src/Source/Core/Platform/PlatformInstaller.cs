/*
 * Activates Google Play Games as the social platform, can swap in a FakeSocial afterwards, and
 * binds SocialPlatformService as the single IPlatformService.
 */
using UnityEngine;

using GooglePlayGames;

using SBM.Logging;
using SBM.DependencyInjection.Installers;
using SBM.DependencyInjection.Containers;


namespace Source.Core.Platform 
{
    public sealed class PlatformInstaller : MonoInstaller {
        
        [SerializeField] bool _authenticateFakeEditorUser = false;
        [SerializeField] string _fakeUserEditorID;

        public override void InstallBindings(IContainer container) {
            
            PlayGamesPlatform.Activate();
            // This runs after Activate, so the fake replaces Play Games; nothing here checks for
            // the editor, so the flag applies in any build.
            if (_authenticateFakeEditorUser) {
                Social.Active = new FakeSocial(true, _fakeUserEditorID);
            }

            container.Bind<IPlatformService>().AsSingle<SocialPlatformService>().NonLazy();
        }
  }
}
