/*
 * Receives the in-game menu controller and the chat menu controller through its [Inject]
 * properties. In LateInitialize it logs an error for each one that was not supplied. Nothing in
 * this class uses them beyond holding the references.
 */
using Source.Game.UI.Chat;
using SBM.DependencyInjection;
using UnityEngine;

namespace Source.Game.UI.InGameMenu
{
	public sealed class InGameMenuInjector : SBM.SBMBehaviour, ILateInitialize
	{
		private IInGameMenuController _ingameController;
		private IChatMenuController _chatmenuController;

		[Inject]
		public IInGameMenuController InGameController
		{
			get => _ingameController;
			set => _ingameController = value;

		}

		[Inject]
		public IChatMenuController ChatMenuController
		{
			get => _chatmenuController;
			set => _chatmenuController = value;

		}

		public void LateInitialize()
		{
			if (_ingameController == null)
			{
				LogError("In game menu controller reference not injected!");
			}

			if (_chatmenuController == null)
			{
				LogError("Chat menu controller reference not injected!");
			}
		}
	}
}
