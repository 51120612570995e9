/*
 * Fills a scroll carousel with copies of one image prefab, one copy per sprite or per color, and
 * passes the carousel's index and focus events on to the callbacks given to Init. Awake subscribes
 * to the carousel's events and OnDestroy unsubscribes. The callbacks stored by Init are the only
 * state shared between the event handlers, so events that fire before Init reach nothing. SetIndex
 * moves the carousel, and SetHighlighted drives a bool on the Animator.
 */
using System;
using SBM;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI
{
    public sealed class ImageCarousel: SBMBehaviour
    {
        /// <summary>
        /// Hashed once so SetHighlighted does no string lookup per call. The name must match a bool
        /// parameter in the assigned animator controller.
        /// </summary>
        private static readonly int ActiveParam = Animator.StringToHash("Active");

        private Action<int> _changedCallback;
        private Action _focusedCallback;
        
        [SerializeField]
        private Image _imagePrefab;
        
        [SerializeField]
        private Transform _content;
        
        [SerializeField]
        private ScrollCarousel _scrollSnap;

        [SerializeField] private Animator _animator;

        protected override void Awake()
        {
            base.Awake();
            if (_scrollSnap != null)
            {
                _scrollSnap.IndexChanged += OnScreenChanged;
                _scrollSnap.Focused += OnFocused;
            }
        }
        
        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (_scrollSnap != null)
            {
                _scrollSnap.IndexChanged -= OnScreenChanged;
                _scrollSnap.Focused -= OnFocused;
            }
        }

        public void Init(Sprite[] sprites, Action<int> changedCallback, Action focusedCallback = null)
        {
            // With no carousel or prefab, Init returns before it stores the callbacks, so later
            // events go nowhere. Items are added under _content, so a second call adds a second
            // set next to the first.
            if (_scrollSnap == null || _imagePrefab == null) return;

            _changedCallback = changedCallback;
            _focusedCallback = focusedCallback;
            
            for (int i = 0; i < sprites.Length; i++)
            {
                Image img = Instantiate(_imagePrefab, _content);
                img.sprite = sprites[i];
            }
            
            // Called once after every item has been instantiated, not once per item.
            _scrollSnap.RefreshContent();
        }
        
        /// <summary>
        /// Works like the sprite overload but tints each prefab copy: colors[i] becomes the i-th
        /// item added, which lines up with the index the changed callback later receives.
        /// </summary>
        public void Init(Color[] colors, Action<int> changedCallback, Action focusedCallback = null)
        {
            if (_scrollSnap == null || _imagePrefab == null) return;

            _changedCallback = changedCallback;
            _focusedCallback = focusedCallback;

            for (int i = 0; i < colors.Length; i++)
            {
                Image img = Instantiate(_imagePrefab, _content);
                img.color = colors[i];
            }
            
            _scrollSnap.RefreshContent();
        }

        public void SetIndex(int index)
        {
            if (_scrollSnap != null)
            {
                _scrollSnap.SnapTo(index);
            }
        }

        public void SetHighlighted(bool focused)
        {
            if (_animator != null)
            {
                _animator.SetBool(ActiveParam, focused);
            }
        }

        private void OnScreenChanged(int index)
        {
            // Needed because the carousel can raise events before Init runs, or after Init was
            // given null callbacks.
            if(_changedCallback == null) return;
            
            _changedCallback(index);
        }

        private void OnFocused()
        {
            if(_focusedCallback == null) return;
            
            _focusedCallback();
        }
    }
}
