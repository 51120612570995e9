/*
 * Keeps a text label listing spectator names and rebuilds it each time the spectate-list-changed
 * signal delivers a new list. Initialize registers for the signal and immediately renders the
 * client service's current names, and Dispose unregisters.
 */
using SBM;
using SBM.DependencyInjection;
using Source.Core.ZalbenexClientService;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Source.Game.UI.InGameMenu
{
	public sealed class SpectatorListView : SBMBehaviour, IInitialize, IDisposable
	{
		[SerializeField]
		private TMP_Text _text = null;
		private SpectateListChangedSignal _spectateListChangedSignal = null;
		private IZalbenexClientService _clientService;

		[Inject]
		private SpectateListChangedSignal SpectateListChangedSignal {  set { _spectateListChangedSignal = value; } }

		[Inject]
		private IZalbenexClientService ClientService { set { _clientService = value; } }

		public void Initialize()
		{
			if(_spectateListChangedSignal != null)
            {
				_spectateListChangedSignal.Register(OnSpectateListChanged);
            }
			else
            {
				LogError("_spectateListChangedSignal is null!");
			}

			if(_clientService != null)
            {
				// Renders the list already known at startup instead of waiting for the first
				// change.
				OnSpectateListChanged(_clientService.SpectatorNames);
            }
			else
            {
				LogError("_clientService is null!");
            }

		}

		public void Dispose()
		{
			if(_spectateListChangedSignal != null)
            {
				_spectateListChangedSignal.UnRegister(OnSpectateListChanged);
            }

			_spectateListChangedSignal = null;
		}

		private void OnSpectateListChanged(List<string> spectators)
		{
			string spectatorString = string.Empty;

			// Null or empty input sets the label to an empty string rather than showing a bare
			// heading.
			if (spectators != null && spectators.Count > 0)
			{
				spectatorString += "Spectators: ";
				for (int i = 0; i < spectators.Count; i++)
				{
					spectatorString += spectators[i];

					// A separator goes only between names. For example, ["A", "B"] becomes
					// "Spectators: A, B", with no trailing comma.
					if (i < spectators.Count - 1)
					{
						spectatorString += ", ";
					}
				}
			}

			_text.text = spectatorString;
		}
	}
}
