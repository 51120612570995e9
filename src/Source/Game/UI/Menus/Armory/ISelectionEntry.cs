/*
 * Armory selection entry: exposes its RectTransform and its maximized and dragging state, receives
 * drag events, and takes three scroll callbacks for begin-drag, drag and end-drag.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Source.Game.UI.Menus.Armory
{
	public interface ISelectionEntry : IDragHandler, IBeginDragHandler, IEndDragHandler
	{
		RectTransform RectTransform { get; }
		bool IsMaximized { get; }
		bool Dragging { get; }

		void SetMaximized(bool maximized);
		void ForceMaximized();
		void HookScrollDrag(System.Action<PointerEventData> cacheOnBeginDrag, System.Action<PointerEventData> cacheOnDrag, System.Action<PointerEventData> cacheOnEndDrag);
	}
}
