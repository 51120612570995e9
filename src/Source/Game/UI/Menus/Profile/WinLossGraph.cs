using System.Diagnostics;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.Menus.Profile
{
    /// <summary>
    /// Displays a player's win/loss history. Each turn on and off <see cref="Image"/>s to represent
    /// a win, a loss or a tie.
    /// Assumes that all <see cref="Image"/> arrays are of equal length.
    /// </summary>
    public class WinLossGraph : SBM.SBMBehaviour
    {
        [SerializeField]
        private Image[] _winBars;
        [SerializeField]
        private Image[] _lossBars;
        [SerializeField]
        private Image[] _tieBars;

        protected override void Awake()
        {
            base.Awake();
        }

        /// <summary>
        /// Character x of the history is drawn on bar end-1-x, so the first character lands on the
        /// last bar. With 5 bars and "WL", bar 4 shows a win, bar 3 a loss, and bars 2 to 0 show
        /// ties. A null history draws all ties.
        /// </summary>
        public void Graph(string winLossHistory)
        {
            if (winLossHistory == null)
            {
                winLossHistory = string.Empty;
            }

            //we care more that the bar lengths are the same, the the string is the same length
            int end = _winBars.Length;
            //just in case the player history is longer than our bar count, which is useful for testing
            int loopCount = Mathf.Min(winLossHistory.Length, end);

            //loop through all the values and map win, tie or loss to the corresponding bars
            for (int x = 0; x < loopCount; x++)
            {
                GraphBar(end - 1 - x, winLossHistory[x]);
            }

            //when you pass less values than the length of the bar arrays, just treat them as ties. That will happen when a player has 0 matches for example
            for (int x = loopCount; x < end; x++)
            {
                GraphBar(end - 1 - x, 'T');
            }
        }


        /// <summary>
        /// Turns on at most one of the three images. A character other than W, L or T hides all
        /// three. The index must be valid in every array.
        /// </summary>
        private void GraphBar(int index, char winLoss)
        {
            _winBars[index].enabled = winLoss == 'W';
            _lossBars[index].enabled = winLoss == 'L';
            _tieBars[index].enabled = winLoss == 'T';
        }

        [Conditional("DEBUG")]
        private void AssertAllArraysAreTheSameLength()
        {
            if (_winBars?.Length != _lossBars?.Length || _lossBars?.Length != _tieBars?.Length)
            {
                LogError("Bar arrays are not of equal length!");
            }
        }
    }
}
