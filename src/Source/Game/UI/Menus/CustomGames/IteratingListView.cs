/*
 * Shows one string from a list at a time, with next and previous buttons that step an index
 * through it. Every change goes through SetIterator. When wrapping, the index cycles around the
 * list; otherwise it is stored as given, and the buttons are disabled at each end. SetIterator
 * then reports the index to an optional callback and shows the matching string. Init must supply
 * the strings before any button is pressed, or SetIterator only logs an error.
 */
namespace Source.Game.UI.Menus.CustomGames
{
    using SBM;
    using System;
    using System.Collections.Generic;
    using TMPro;
    using UnityEngine;
    using UnityEngine.UI;

    public sealed class IteratingListView : SBMBehaviour
    {
        private List<string> _displayStrings;
        private int _iterator;
        private Action<int> _iteratorChangedCallback;

        [SerializeField] private Button _nextButton;
        [SerializeField] private Button _previousButton;
        [SerializeField] private TextMeshProUGUI _text;
        /// <summary>
        /// Chooses between cycling past either end of the list and stopping at the ends with
        /// disabled buttons.
        /// </summary>
        [SerializeField] private bool _isWrapping;

        public int Iterator { get { return _iterator; } }

        protected override void Awake()
        {
            base.Awake();

            if (_nextButton != null)
            {
                _nextButton.onClick.AddListener(MoveNext);
            }
            else
            {
                LogError($"{nameof(_nextButton)} is null!");
            }

            if (_previousButton != null)
            {
                _previousButton.onClick.AddListener(MovePrevious);
            }
            else
            {
                LogError($"{nameof(_previousButton)} is null!");
            }

            if (_text == null)
            {
                LogError($"{nameof(_text)} is null!");
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (_nextButton != null)
            {
                _nextButton.onClick.RemoveListener(MoveNext);
            }
            if (_previousButton != null)
            {
                _previousButton.onClick.RemoveListener(MovePrevious);
            }
        }

        public void Init(List<string> stringsToDisplay, Action<int> iteratorChangedCallback = null)
        {
            _displayStrings = stringsToDisplay;
            _iteratorChangedCallback = iteratorChangedCallback;

            // Starting at 0 also runs the callback once, so the caller receives the initial
            // selection at once.
            SetIterator(0);
        }

        /// <summary>
        /// Overload to set the initial iterator value. Also takes an optional parameter to update the strings to display.
        /// </summary>
        internal void Init(Action<int> iteratorChangedCallback, int startingIterator = 1, List<string> stringsToDisplay = null)
        {
            // A null list keeps the strings from an earlier Init, so only the callback and
            // starting index change.
            if (stringsToDisplay != null)
            {
                _displayStrings = stringsToDisplay;
            }

            _iteratorChangedCallback = iteratorChangedCallback;

            SetIterator(startingIterator);
        }

        public void SetInteractable(bool isInteractable)
        {
            // When wrapping, neither end blocks movement, so both buttons simply follow the flag.
            if (_isWrapping)
            {
                _nextButton.interactable = isInteractable;
                _previousButton.interactable = isInteractable;
            }
            else
            {
                if (isInteractable)
                {
                    // With 3 strings and index 2 the next button is disabled; at index 0 the
                    // previous button is disabled.
                    _nextButton.interactable = _iterator != _displayStrings.Count - 1;
                    _previousButton.interactable = _iterator != 0;
                }
                else
                {
                    _nextButton.interactable = false;
                    _previousButton.interactable = false;
                }
            }
        }

        /// <summary>
        /// Set the current iterator directly
        /// </summary>
        public void SetIterator(int newIterator)
        {
            if (_isWrapping)
            {
                if (_displayStrings.Count > 0)
                {
                    // Adding Count before the modulo makes stepping back from 0 land on the last
                    // item: with 4 strings, -1 gives 3 % 4 = 3, and 4 gives 8 % 4 = 0.
                    _iterator = (newIterator + _displayStrings.Count) % _displayStrings.Count;
                }
                else
                {
                    _iterator = 0;
                }
            }
            else
            {
                // Here the index is not clamped; the end checks below disable the buttons instead.
                // A null list makes the lifted comparison true, which leaves next enabled.
                _iterator = newIterator;
                _nextButton.interactable = _iterator != _displayStrings?.Count - 1;
                _previousButton.interactable = _iterator != 0;
            }

            // The callback runs before the text is set, and it runs even when the list is null.
            _iteratorChangedCallback?.Invoke(_iterator);

            if (_displayStrings != null)
            {
                // An index past the end of the list leaves the previous text on screen.
                if (_iterator < _displayStrings.Count)
                {
                    _text.text = _displayStrings[_iterator];
                }
            }
            else
            {
                _logger.LogError($"{nameof(_displayStrings)} is null! Make sure to call {nameof(Init)} before any button is pressed!");
            }
        }

        private void MoveNext()
        {
            SetIterator(_iterator + 1);
        }

        private void MovePrevious()
        {
            SetIterator(_iterator - 1);
        }
    }
}
