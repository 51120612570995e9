using SBM;
using Source.Core.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Source.Game.UI.Menus.Home
{
    /// <summary>
    /// Component to forwarder drag events to the owning Home View.
    /// In Unity's UI system, the drag must begin on an object containing a Graphic, but from there
    /// continue on other overlapping objects regardless of type. Really only needed for cases where
    /// you want a plain object (e.g. the pawn in "find my match") to be draggable.
    /// </summary>
    [RequireComponent(typeof(EmptyGraphic))]
    public sealed class DragEventForwarder : SBMBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        /// <summary>
        /// Owning Home View, which will be receiving the Drag events
        /// </summary>
        [SerializeField]
        private HomeView _homeView;

        /// <summary>
        /// Handle drag-begin events
        /// </summary>
        /// <param name="eventData">Data for the event</param>
        void IBeginDragHandler.OnBeginDrag(PointerEventData eventData)
        {
            _homeView.OnBeginDrag(eventData);
        }


        /// <summary>
        /// Handle drag events
        /// </summary>
        /// <param name="eventData">Data for the event</param>
        void IDragHandler.OnDrag(PointerEventData eventData)
        {
            _homeView.OnDrag(eventData);
        }


        /// <summary>
        /// Handle drag-end events
        /// </summary>
        /// <param name="eventData">Data for the event</param>
        void IEndDragHandler.OnEndDrag(PointerEventData eventData)
        {
            _homeView.OnEndDrag(eventData);
        }
    }
}
