/*
 * Moves a ScrollRect's content so that one child element sits at the content parent's origin,
 * either at once or by easing there frame by frame. RefreshContent must run first, because it
 * collects the elements and the element width that SnapTo, ScrollTo and the Update easing depend
 * on. When a drag ends, the scroll velocity is projected forward to choose the nearest element,
 * which is then eased into place; clicking an element eases to it directly. IndexChanged fires
 * every time SetIndex assigns CurrentIndex, and Focused fires when a drag or click selects the
 * carousel.
 */
using System;
using System.Collections.Generic;
using SBM;
using SBM.DependencyInjection.Signals;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Source.Game.UI {
    public sealed class ScrollCarousel : SBMBehaviour, IBeginDragHandler, IEndDragHandler, IPointerClickHandler {
        private List<RectTransform> _elements;
        private float _elementWidth;
        private bool _isDragging,
                     _isLerping;
        /// <summary>
        /// Content localPosition being eased toward; _lerpTargetIndex is the element it centres.
        /// </summary>
        private Vector3 _lerpTarget;
        private int _lerpTargetIndex;
        /// <summary>
        /// Makes Update announce the target index only once per ScrollTo.
        /// </summary>
        private bool _hasSetLerpIndex;

        [SerializeField]
        private ScrollRect _scrollRect;
        [SerializeField]
        private Transform _content;
        [SerializeField]
        private float ScrollRate = 7.5f;


        public event IndexChangedHandler IndexChanged;
        public event FocusedHandler      Focused;

        public int CurrentIndex { get; private set; }


        protected override void Awake() {
            base.Awake();

            this._elements = new List<RectTransform>();
        }

        private void Update() {
            if (this._content != null && this._isLerping) {
                // Lerping by ScrollRate times deltaTime closes a fixed share of the remaining gap
                // each frame, giving an ease-out; at 7.5 and 60 fps each frame closes 12.5% of the
                // gap.
                this._content.localPosition = Vector3.Lerp(this._content.localPosition, this._lerpTarget, this.ScrollRate * Time.deltaTime);

                // Easing stops within 0.05 units, because the lerp only creeps ever closer to the
                // target.
                if (Vector3.Distance(this._content.localPosition, this._lerpTarget) < 0.05f) {
                    this._isLerping = false;
                }

                // The index is announced once the content is within half an element width, e.g.
                // within 100 units for 200-wide elements, without waiting for the ease to finish;
                // a drag that cancels the ease earlier leaves CurrentIndex unchanged.
                if (!this._hasSetLerpIndex &&
                    Vector3.Distance(this._content.localPosition, this._lerpTarget) < this._elementWidth / 2.0f) {
                    this._hasSetLerpIndex = true;

                    this.SetIndex(this._lerpTargetIndex);
                }
            }
        }


        public void RefreshContent() {
            if (this._content == null) {
                return;
            }

            this._elements.Clear();

            // Only direct RectTransform children are collected, and their hierarchy order defines
            // the element indices.
            foreach (Transform child in this._content) {
                RectTransform childTransform = child as RectTransform;

                if (childTransform != null) {
                    this._elements.Add(childTransform);
                }
            }

            // The layout is rebuilt immediately so element sizes and positions are current before
            // the width is read and before any snap uses them.
            LayoutRebuilder.ForceRebuildLayoutImmediate(this._content as RectTransform);

            if (this._elements.Count > 0) {
                // The width comes from the first child only; with no children the previous width
                // is kept.
                this._elementWidth = this._elements[0].rect.width;
            }
        }
        public void SnapTo(int index) {
            if (index < 0 || index >= this._elements.Count) {
                this.LogError("The index is out of range: " + index);

                return;
            }

            if (this._scrollRect != null) {
                this._scrollRect.velocity = Vector2.zero;
            }

            if (this._content != null) {
                // Content is set to the negated element position so the element lands on the
                // parent's origin; e.g. an element at (400, 0) puts the content at (-400, 0).
                this._content.localPosition = -this._elements[index].localPosition;
            }

            this.SetIndex(index);
        }
        public void ScrollTo(int index) {
            if (index < 0 || index >= this._elements.Count) {
                this.LogError("The index is out of range: " + index);

                return;
            }

            if (this._scrollRect != null) {
                this._scrollRect.velocity = Vector2.zero;
            }

            // Only the target is stored here; Update moves the content and announces the index.
            this._isLerping           = true;
            this._lerpTarget          = -this._elements[index].localPosition;
            this._lerpTargetIndex     = index;
            this._hasSetLerpIndex = false;
        }


        private void SetIndex(int index) {
            this.CurrentIndex = index;

            this.IndexChanged?.Invoke(index);
        }

        private int FindClosestIndex(Vector3 localPosition) {
            float minDistance = float.PositiveInfinity;
            int resultIndex = 0;
            for (int i = 0; i < this._elements.Count; i++) {
                // Because content at -p centres the element at p, the candidate position is
                // negated before comparing. Ties keep the earlier index, and an empty list returns
                // 0, which ScrollTo then rejects as out of range.
                float currentDistance = Vector3.Distance(-localPosition, this._elements[i].localPosition);

                if (currentDistance < minDistance) {
                    minDistance = currentDistance;
                    resultIndex = i;
                }
            }

            return resultIndex;
        }

        private Vector3 GetDisplacement(Vector2 velocity, float decelerationRate) {
            // Estimates how far the released scroll would coast: velocity scaled by e^-(1+rate),
            // e.g. velocity (1000, 0) with rate 0.135 gives about (321, 0).
            return velocity * Mathf.Exp(-(1f + decelerationRate));
        }


        // interface functions
        public void OnBeginDrag(PointerEventData eventData) {
            EventSystem.current.SetSelectedGameObject(this.gameObject);
            this.Focused?.Invoke();
            // Any running ease is cancelled so it does not fight the user's drag.
            this._isLerping = false;
            this._isDragging = true;
        }

        public void OnPointerClick(PointerEventData eventData) {
            // Clicks are ignored during a drag, and a hit counts only when the pressed object is
            // itself an element rather than a child inside one.
            if (!this._isDragging) {
                if (eventData.pointerPressRaycast.gameObject != null) {
                    EventSystem.current.SetSelectedGameObject(this.gameObject);
                    this.Focused?.Invoke();
                    Transform eventDataHit = eventData.pointerPressRaycast.gameObject.transform;

                    for (int i = 0; i < this._elements.Count; i++) {
                        if (eventDataHit == this._elements[i]) {
                            this.ScrollTo(i);
                            break;
                        }
                    }
                }
            }
        }

        public void OnEndDrag(PointerEventData eventData) {
            this._isDragging = false;

            if (this._scrollRect == null || this._content == null) {
                return;
            }
            // The XOR passes only when exactly one of horizontal and vertical is enabled.
            if (!(this._scrollRect.horizontal ^ this._scrollRect.vertical)) {
                this.LogError("Must enable exactly 1 axis for the scroll carousel to function");

                return;
            }

            Vector3 displacement = this.GetDisplacement(this._scrollRect.velocity, this._scrollRect.decelerationRate);
            // The projected landing point decides which element to ease to.
            int index = this.FindClosestIndex(this._content.localPosition + displacement);

            this.ScrollTo(index);
        }


        // delegates
        public delegate void IndexChangedHandler(int index);
        public delegate void FocusedHandler();
    }
}
