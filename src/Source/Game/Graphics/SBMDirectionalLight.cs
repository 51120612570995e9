/*
 * Keeps a directional light out of LightController until the gameplay scene becomes visible: the
 * injected signal is subscribed in Initialize, its handler disables the underlying light and
 * registers this object, and OnDestroy unsubscribes.
 */
using SBM.DependencyInjection;
using Source.Game.Signals;

namespace Source.Game.Graphics
{
    public sealed class SBMDirectionalLight : SBMLight, IInitialize
    {
        private GameplaySceneVisibleSignal _gameplaySceneVisibleSignal;
        [Inject]
        private GameplaySceneVisibleSignal GameplaySceneSignal { get => _gameplaySceneVisibleSignal; 
            set => _gameplaySceneVisibleSignal = value; }

        public void Initialize()
        {
            // Initialize must run after injection; otherwise the field is still null and only an
            // error is logged, so the light is never registered.
            if (_gameplaySceneVisibleSignal != null)
            {
                _gameplaySceneVisibleSignal.Register(OnGameplaySceneVisible);
            }
            else
            {
                LogError("Gameplay Scene Visible Signal failed to be injected");
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Guards the failed-injection case where nothing was subscribed.
            if (_gameplaySceneVisibleSignal != null)
            {
                _gameplaySceneVisibleSignal.UnRegister(OnGameplaySceneVisible);
            }
            _gameplaySceneVisibleSignal = null;
        }

        //We don't want to enable this until it is rendering the game scene
        protected override void OnEnable()
        {

        }

        private void OnGameplaySceneVisible()
        {
            if (_light != null)
            {
                // Turns off the underlying light and caches its type before LightController
                // receives it.
                _light.enabled = false;
                LightType = _light.type;
            }

            // Runs even when _light is null, so registration happens regardless.
            LightController.AddLight(this);
        }
    }
}
