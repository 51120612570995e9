/*
 * Coordinates the loadout slots held by a LoadoutCollection. Awake subscribes to every slot's
 * events, and Initialize registers for gameplay UI state changes. LateInitialize fills the slots
 * from the local player's loadouts, keeps them in sync, and starts listening for touches. Choosing
 * a slot, or touching empty space after a choice, fires RequestLoadoutSignal with the slot index.
 * _lastLoadoutIDSelected stays -1 until a choice is made, and its value decides how the view
 * behaves when shown.
 */
using NorviRio.Core;
using Source.Core.ZalbenexClientService;
using Source.Core.Audio;
using Source.Core.Scenes;
using Source.Core.Util;
using Source.Core.WebServices.Data;
using Source.Game.Arenas;
using Source.Game.Data;
using Source.Game.InputDevices;
using SBM;
using SBM.DependencyInjection;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Source.Game.UI.Gameplay.Loadout
{
	public sealed class LoadoutView : SBMBehaviour, IInitialize, ILateInitialize, IDisposable
	{
		private GameplayUIStateChangeSignal _stateChangeSignal;
		/// <summary>
		/// An index into _loadoutCollection.Slots, or -1 before any slot has been chosen or
		/// focused.
		/// </summary>
		private int _lastLoadoutIDSelected;
		private IInputService _inputService;
		private RequestLoadoutSignal _requestLoadout;
		private ZalbenexClientLoadouts _clientLoadouts;
		private IVisualDataService _visualDataService;
		private ISceneLoader _sceneLoader;

		[SerializeField] LoadoutCollection _loadoutCollection;

		[SerializeField] AudioEvent _loadoutSelectionAudioEvent;

		[Inject]
		private GameplayUIStateChangeSignal StateChangeSignal { get => _stateChangeSignal; set => _stateChangeSignal = value; }
		[Inject]
		public IInputService InputService { get => _inputService; set => _inputService = value; }
		[Inject]
		public RequestLoadoutSignal RequestLoadoutSignal { get => _requestLoadout; set => _requestLoadout = value; }
		[Inject]
		public ZalbenexClientLoadouts ZalbenexClientLoadouts { set => _clientLoadouts = value; }
		[Inject]
		public IVisualDataService VisualDataService { get => _visualDataService; set => _visualDataService = value; }
		[Inject] private ISceneLoader SceneLoader { set => _sceneLoader = value; }
		[Inject] private IAudioService AudioService {get;set;}
		[Inject] private IInputDevice InputDevice {get;set;}

		protected override void Awake()
		{
			base.Awake();

			_lastLoadoutIDSelected = -1;

			List<LoadoutSlotView> slots = _loadoutCollection.Slots;

			if (slots != null && slots.Count > 0)
			{
				for (int i = 0; i < slots.Count; i++)
				{
					LoadoutSlotView slot = slots[i];

					// ReferenceEquals skips Unity's overloaded null test, so only entries that are
					// truly null get the error log.
					if (!ReferenceEquals(slot, null))
					{
						// Pressing the slot or either weapon card selects the whole loadout
						// through the same handler.
						slot.SlotSelected += OnSlotSelected;
						slot.PrimarySelected += OnSlotSelected;
						slot.SecondarySelected += OnSlotSelected;
						slot.SlotDeselected += OnSlotDeselected;
					}
					else
					{
						LogError("Slot at Index: {0} is invalid! GameObject: {1}", i, name);
					}
				}
			}
		}

		public void Initialize()
		{
			if (_stateChangeSignal != null)
			{
				_stateChangeSignal.Register(OnStateChangeSignal);
			}
			else
			{
				_logger.LogError("failed to inject StateChangeSignal!");
			}
		}

		public void LateInitialize()
		{
			if (_clientLoadouts != null)
			{
				// Applies the current loadouts before subscribing, so the slots are filled even if
				// no change event ever arrives.
				OnLoadoutsUpdated(_clientLoadouts.LocalPlayerLoadout);

				_clientLoadouts.LocalPlayerLoadoutChanged += OnLoadoutsUpdated;
			}
			else
			{
				LogError("Join Request Granted Signal Failed to be injected");
			}

			if (_inputService != null)
			{
				_inputService.TouchDown += OnTouchDown;
			}
			else
			{
				LogError("No input service found!");
			}

			if (_requestLoadout == null)
			{
				LogError("Request loadout signal not found!");
			}
		}

		public void Dispose()
		{
			List<LoadoutSlotView> slots = _loadoutCollection.Slots;

			if (slots != null && slots.Count > 0)
			{
				for (int i = 0; i < slots.Count; i++)
				{
					LoadoutSlotView slot = slots[i];

					if (slot != null)
					{
						slot.SlotSelected -= OnSlotSelected;
						slot.PrimarySelected -= OnSlotSelected;
						slot.SecondarySelected -= OnSlotSelected;
					}
				}
			}

			if (_stateChangeSignal != null)
			{
				_stateChangeSignal.UnRegister(OnStateChangeSignal);
			}

			if (_clientLoadouts != null)
			{
				_clientLoadouts.LocalPlayerLoadoutChanged -= OnLoadoutsUpdated;
			}

			_stateChangeSignal = null;
			_clientLoadouts = null;
		}

		/// <summary>
		/// The first branch runs while no slot is chosen, whatever visible is. With a controller it
		/// focuses slot 0, and without one it plays every slot's intro. Once a slot is chosen,
		/// showing the view re-highlights and refocuses it, and hiding only deactivates the object.
		/// </summary>
		public void SetVisible(bool visible = true)
		{
			if (!ReferenceEquals(gameObject, null))
			{
				gameObject.SetActive(visible);
			}

			if (_lastLoadoutIDSelected == -1)
			{
				if (InputDevice.IsControllerConnected)
				{
					_lastLoadoutIDSelected = 0;
					SelectLastSelectedLoadout();
				}
				else
				{
					var slots = _loadoutCollection.Slots;
					// i holds the slot count and j walks the indices.
					for(int i = slots.Count, j = 0; j < i; j++)
					{
						var slot = slots[j];
						slot.PlayIntro();
					}
				}
			}
			else if(_lastLoadoutIDSelected != -1 && visible)
			{
				_loadoutCollection.Slots[_lastLoadoutIDSelected].HighlightButton();
				SelectLastSelectedLoadout();
			}
		}

		private void SelectLastSelectedLoadout()
		{
			LoadoutSlotView slot = _loadoutCollection.Slots[_lastLoadoutIDSelected];
			// Giving the slot's GameObject event-system focus lets controller navigation start
			// from it.
			EventSystem.current.SetSelectedGameObject(slot.gameObject);
			slot.HighlightButton();
		}

		/// <summary>
		/// Pairs loadouts[i] with slots[i] by position, so the array needs at least as many entries
		/// as there are slots. A null or empty array leaves the slots as they were.
		/// </summary>
		private void OnLoadoutsUpdated(LoadoutInfo[] loadouts)
		{
			if (loadouts != null && loadouts.Length > 0)
			{
				List<LoadoutSlotView> slots = _loadoutCollection.Slots;

				for (int i = 0; i < slots.Count; i++)
				{
					LoadoutSlotView slot = slots[i];

					LoadoutInfo info = loadouts[i];

					slot.ConfigureGameplaySlot(i, info.PrimaryWeapon, info.SecondaryWeapon);
				}
			}
		}

		private void OnSlotSelected(LoadoutSlotView slot)
		{
			// The slot ID is the position given to it in OnLoadoutsUpdated, so the fired value is
			// a loadout index.
			_lastLoadoutIDSelected = slot.ID;

			_requestLoadout.Fire(_lastLoadoutIDSelected);

			_loadoutCollection.SetSelected(_lastLoadoutIDSelected);

			AudioService.Play(_loadoutSelectionAudioEvent);
		}

		private void OnStateChangeSignal(GameplayUIState state)
		{
			SetVisible(state == GameplayUIState.SelectLoadout);

			// With a controller, SetVisible has already set the index to 0, so this is skipped.
			// Without one the index stays -1 and the collection is told to mark slot 0.
			if(_lastLoadoutIDSelected == -1 && state == GameplayUIState.SelectLoadout)
			{
				_loadoutCollection.SetSelected(0);
			}
		}

		/// <summary>
		/// A touch on no UI object re-requests the last chosen loadout, but only while this view is
		/// active and no controller is connected. Before any choice, nothing is fired.
		/// </summary>
		private void OnTouchDown(InputEventData eventData)
		{
			if (gameObject.activeInHierarchy && !eventData.ControllerConnected)
			{
				GameObject pointerOver = eventData.PointerOver;
				
				if (pointerOver == null)
				{
					if(_lastLoadoutIDSelected >= 0)
					{
						_requestLoadout.Fire(_lastLoadoutIDSelected);
					}
				}
			}
		}

		/// <summary>
		/// Clears Intro on every slot other than the one that raised the event.
		/// </summary>
		private void OnSlotDeselected(LoadoutSlotView deactivatedSlot)
		{
			var slots = _loadoutCollection.Slots;
			for(int i = slots.Count, j = 0; j < i; j++)
			{
				var slot = slots[j];
				if(slot != deactivatedSlot)
					slot.StopIntroParam();
			}
		}
	}
}
