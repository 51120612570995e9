/*
 * Popup debug menu where each Display(true) toggles an FPS and memory readout. While shown, the
 * readout moves under the canvas parent, and it goes back under the panel parent when hidden.
 * Update refreshes the text only while enabled.
 */
using System;
using TMPro;
using UnityEngine;

namespace Source.Core.Debugging
{
	public sealed class FPSDebugMenu : DebugMenu
	{
		public override string MenuItemName => _enabled ? "Hide FPS" : "Show FPS";

		public override bool Popup => true;

		public override void Initialize()
		{
			base.Initialize();
			_deltaTime = 0;
			gameObject.SetActive(false);
		}

		private void Update()
		{
			if (_enabled)
			{
				// Moving average with weight 0.1: from 0.016 s, a 0.026 s frame gives 0.017 s,
				// shown as FPS 58, MS 17.
				_deltaTime += (Time.deltaTime - _deltaTime) * 0.1f;

				if (_fpsText != null)
				{
					var ms = _deltaTime * 1000;
					var fps = 1 / _deltaTime;
					var text = $"FPS: {(int)fps} MS: {(int)ms}";
					_fpsText.text = text;
				}

				if (_memoryText != null && Time.time >= _nextMemoryUpdateTime)
				{
					// Memory is refreshed at most every 60 s, starting on the first enabled frame;
					// integer division gives whole megabytes.
					_nextMemoryUpdateTime = Time.time + 60;
					var text = $"Memory: {GC.GetTotalMemory(false) / 1000000}MB";
					_memoryText.text = text;
				}
			}
		}

		public override void Display(bool show = true)
		{
			// Display(false) always turns the readout off; Display(true) flips it.
			_enabled = show ? !_enabled : false;
			base.Display(_enabled);
			if (_transform != null)
			{
				var parent = _enabled ? _canvasParent : _panelParent;
				_transform.SetParent(parent, false);
			}
			gameObject.SetActive(show);
		}

		[SerializeField]
		private TextMeshProUGUI _fpsText = default;

		[SerializeField]
		private TextMeshProUGUI _memoryText = default;

		private float _deltaTime = 0;
		private bool _enabled = false;
		private float _nextMemoryUpdateTime = 0;
	}
}
