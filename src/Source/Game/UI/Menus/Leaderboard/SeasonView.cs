/*
 * Shows a season's name, description, previous winners and countdown, and a button toggles an info
 * dialog. Awake hides every winner slot and clears the clock. Populate then reveals as many slots
 * as there are winners and hands the season to the countdown clock, and the caller ticks the clock
 * through UpdateClock.
 */
using Source.Core.Util;
using Source.Core.WebServices.Responses.User;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.Menus.Leaderboard
{
    public sealed class SeasonView : SBM.SBMBehaviour
    {
        [SerializeField]
        private TMP_Text _seasonDate;

        [SerializeField]
        private SeasonCountdownClock _countdownClock;

        [SerializeField]
        private PressedButton _infoButton;

        [SerializeField]
        private GameObject _infoDialog;

        [SerializeField]
        private RectTransform _infoContent;

        [SerializeField]
        private TMP_Text _infoText;

        [SerializeField]
        private SeasonTopEntry[] _topEntries;

        protected override void Awake()
        {
            base.Awake();
            if (_infoButton != null)
            {
                _infoButton.onClick.AddListener(OnInfoPressed);
            }

			// Deactivate top entries
			foreach (SeasonTopEntry entry in _topEntries)
			{
				entry.gameObject.SetActive(false);
			}

            // Zero makes the countdown show empty text until a real timestamp arrives.
            UpdateClock(0);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (_infoButton != null)
            {
                _infoButton.onClick.RemoveListener(OnInfoPressed);
            }
        }

        public void UpdateClock(long now)
        {
            if (_countdownClock != null)
            {
                _countdownClock.UpdateClock(now);
            }
        }

        /// <summary>
        /// seasonData is dereferenced without a null check, so it must be non-null whenever any of
        /// these display fields are assigned.
        /// </summary>
        public void Populate(SeasonData seasonData)
        {
            if (_seasonDate != null)
            {
                _seasonDate.text = seasonData.Name;
            }

			if (_topEntries != null)
			{
				// Only as many slots as both arrays allow are filled. For example, 3 slots and 2
				// winners show slots 0 and 1 and hide slot 2, and winners beyond the last slot are
				// not shown.
				int length = Mathf.Min(_topEntries.Length, seasonData.PreviousWinners.Length);

				// Activate entries and populate them
				for (int i = 0; i < length; ++i)
				{
					_topEntries[i].gameObject.SetActive(true);
					_topEntries[i].Populate(seasonData.PreviousWinners[i]);
				}

				// Deactivate remaining
				for (int i = length, topEntriesLength = _topEntries.Length; i < topEntriesLength; ++i)
				{
					_topEntries[i].gameObject.SetActive(false);
				}
			}

            if (_infoText != null)
            {
                _infoText.text = seasonData.Description;
            }

            if (_countdownClock != null)
            {
                _countdownClock.Populate(seasonData);
            }
        }

        private void OnInfoPressed()
        {
            if (_infoDialog != null)
            {
                _infoDialog.gameObject.SetActive(!_infoDialog.gameObject.activeSelf);

                // Rebuilding right after opening lets the dialog's layout fit the description text
                // in the same frame, instead of waiting for the next layout pass.
                if (_infoDialog.gameObject.activeSelf)
                {
                    LayoutRebuilder.ForceRebuildLayoutImmediate(_infoContent);
                }
            }
        }
    }
}
