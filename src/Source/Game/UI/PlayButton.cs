/*
 * Button that, after the base pointer-exit and pointer-up handling, instantly forces its visual
 * state back to Normal so it doesn't stay drawn as highlighted or pressed.
 */
namespace Source.Game.UI
{
    using UnityEngine;
    using UnityEngine.UI;
    using UnityEngine.EventSystems;
    using SBM;

    public class PlayButton : Button
    {
        public PlayButton()
        {

        }

        public override void OnPointerExit(PointerEventData eventData)
        {
            base.OnPointerExit(eventData);
            DoStateTransition(SelectionState.Normal, true);
        }

        public override void OnPointerUp(PointerEventData eventData)
        {
            base.OnPointerUp(eventData);
            DoStateTransition(SelectionState.Normal, true);
        }
    }
}
