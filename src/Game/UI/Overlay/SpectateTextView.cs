/*
 * Shows this overlay only while the gameplay UI is Pending or Spectating, and hides its spectate
 * text once a join request is granted. Initialize subscribes to two injected signals and OnDestroy
 * unsubscribes from them. The state handler toggles the whole GameObject, while the join handler
 * deactivates only the child text object.
 */
namespace Game.UI.Overlay
{
	using UnityEngine;
	using SBM;
	using SBM.DependencyInjection;
	using Source.Core.ZalbenexClientService;
	using Source.Game.UI.Gameplay;

	public sealed class SpectateTextView : SBMBehaviour, IInitialize
	{
		private GameplayUIStateChangeSignal _stateChangeSignal;
		private JoinRequestGrantedSignal _joinRequestGranted;

		[SerializeField]
		private GameObject _spectateTextObject;

		[Inject]
		private GameplayUIStateChangeSignal StateChangeSignal { get => _stateChangeSignal; set => _stateChangeSignal = value; }

		[Inject]
		public JoinRequestGrantedSignal JoinRequestGranted { get => _joinRequestGranted; set => _joinRequestGranted = value; }

		/// <summary>
		/// Runs after injection, so the signal fields are already set here; a missing signal is
		/// logged and its handler is never registered.
		/// </summary>
		public void Initialize()
		{
			if (_stateChangeSignal != null)
			{
				_stateChangeSignal.Register(OnStateChangeSignal);
			}
			else
			{
				_logger.LogError("failed to inject StateChangeSignal");
			}

			if (_joinRequestGranted != null)
			{
				_joinRequestGranted.Register(JoinRequestGrantedHandler);
			}
			else
            {
				LogError("Join Request Granted Signal Failed to be injected");
            }

			if (_spectateTextObject == null)
            {
				LogError("Spectator text object hasn't been linked in the inspector");
            }
		}

        protected override void OnDestroy()
		{
			base.OnDestroy();

			// Each handler is unregistered only if its signal exists, because calling UnRegister
			// on null would throw.
			if (_stateChangeSignal != null)
			{
				_stateChangeSignal.UnRegister(OnStateChangeSignal);
			}

			if (_joinRequestGranted != null)
			{
				_joinRequestGranted.UnRegister(JoinRequestGrantedHandler);
			}
			else
			{
				LogError("Join Request Granted Signal Failed to be unregistered");
			}

			_stateChangeSignal = null;
		}

		private void OnStateChangeSignal(GameplayUIState state)
		{
			if (gameObject != null)
			{
				// Any state other than Pending or Spectating deactivates the object, including its
				// child text.
				gameObject.SetActive((state == GameplayUIState.Pending || state == GameplayUIState.Spectating));
			}
		}

		/// <summary>
		/// localPlayerID is not used; any grant hides the text object.
		/// </summary>
		private void JoinRequestGrantedHandler(int localPlayerID)
		{
			if (_spectateTextObject != null)
			{
				_spectateTextObject.SetActive(false);
			}
		}
	}
}
