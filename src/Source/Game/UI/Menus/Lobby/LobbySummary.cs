/*
 * Shows or hides the lobby summary by toggling its game object and recording the shown state,
 * which Visible reports.
 */
using Source.Core.Settings;
using SBM;
using UnityEngine;

namespace Source.Game.UI.Menus.Lobby
{
    public sealed class LobbySummary : MonoBehaviour, IDisplayable
    {
        #region Delegates        

        public delegate void LobbySummaryDoneHandler();
        #endregion

        #region Events

        public event LobbySummaryDoneHandler SummaryDone;
        #endregion

        #region Private Fields
        private bool _visible;
        #endregion

        #region Properties
        public bool Visible
        {
            get { return _visible; }
        }
        #endregion

        #region IDisplayable methods

        /// <summary>
        /// Calling with no argument shows it; Visible reports the flag set here, not whether the
        /// object is active in the hierarchy.
        /// </summary>
        public void Display(bool show = true)
        {
            _visible = show;
            gameObject.SetActive(_visible);
        }
        #endregion
    }
}
