/*
 * Hosts a vertical scroll list of selection entries, expanding one entry at a time and scrolling
 * the content so a chosen entry is in view. Entries are parented under the scroll content in Add
 * and handed this list's drag handlers, so drags on an entry reach the ScrollRect. SetSelected
 * toggles an entry open and collapses every other open entry in the list. CenterTo and
 * CenterToItem place the content from each entry's sibling index times the collapsed row height.
 * That height must be set with UpdateChildCollpaseSize before centering.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

using SBM.DependencyInjection;
using SBM.DependencyInjection.Factories;

namespace Source.Game.UI.Menus.Armory
{
    public sealed class SelectionList : MonoBehaviour
    {
        [SerializeField] private TMP_Text _text;
		[SerializeField] private ScrollRect _scroll;
        [SerializeField] private RectTransform _scrollContent;

        /// <summary>
        /// Turns vertical scrolling on the ScrollRect on or off; horizontal movement is not
        /// touched.
        /// </summary>
        public bool CanScroll
        {
            get { return _scroll.vertical; }
            set { _scroll.vertical = value; }
        }

        /// <summary>
        /// Holds entries in the order they were added. Only entries added through Add are collapsed
        /// by SetSelected and Hide.
        /// </summary>
        private List<ISelectionEntry> _entries;

        /// <summary>
        /// Built once in Awake so every entry gets the same delegate instances. Add passes them on,
        /// so entries added before Awake would get nulls.
        /// </summary>
        private Action<PointerEventData> _cacheOnBeginDrag;
        private Action<PointerEventData> _cacheOnDrag;
        private Action<PointerEventData> _cacheOnEndDrag;

        /// <summary>
        /// Set only between the begin-drag and end-drag forwarded to the ScrollRect. SetSelected
        /// reads it so that a scroll drag can still select an entry that reports it is dragging.
        /// </summary>
        private bool _scrolling;
        /// <summary>
        /// Height of one collapsed entry, which CenterToItem treats as a fixed row height. It stays
        /// zero until UpdateChildCollpaseSize is called, and every center position is then zero.
        /// </summary>
        private float _childCollapseSize;

        private void Awake()
        {
            _entries = new List<ISelectionEntry>();

            _cacheOnBeginDrag = OnBeginDrag;
            _cacheOnDrag = OnDrag;
            _cacheOnEndDrag = OnEndDrag;
        }

        private void OnDestroy()
        {
            // Drops only the references; the entry objects stay parented under the scroll content.
            Clear();

            _cacheOnBeginDrag = null;
            _cacheOnDrag = null;
            _cacheOnEndDrag = null;
        }

        public void SetLoadoutText(string text)
        {
            _text.text = text;
        }

        public void Add(ISelectionEntry entry)
        {
            // Passing false keeps the entry's local layout values rather than its world position,
            // so the layout group can place it.
            entry.RectTransform.SetParent(_scrollContent, false);
            entry.HookScrollDrag(_cacheOnBeginDrag, _cacheOnDrag, _cacheOnEndDrag);

            _entries.Add(entry);
        }

        public void Clear()
        {
            _entries.Clear();
        }

        public void UpdateChildCollpaseSize(float size)
        {
            _childCollapseSize = size;
        }

        /// <summary>
        /// With forcedOpen false, the entry is force-maximized first and centering waits one frame
        /// in InternalCenterTo. With forcedOpen true, centering uses the entry's own index at once,
        /// without the two-row lead.
        /// </summary>
        public void CenterTo(ISelectionEntry entry, bool forcedOpen = false)
        {
            if (!forcedOpen)
            {
                StartCoroutine(InternalCenterTo(entry, forcedOpen));
            }
            else
            {
                CenterToItem(entry.RectTransform, forcedOpen);
            }
        }

        public void CenterToItem(RectTransform entry, bool forcedOpen = false)
        {
            if(entry == null || _scrollContent == null)
            {
                return;
            }

            var entryIndex = entry.GetSiblingIndex();
            int maximizedIndex = entryIndex;

            if(!forcedOpen)
            {
                // Leaves two rows above the entry, clamped at zero. For example, index 5 gives 3
                // and index 2 gives 0.
                maximizedIndex = entryIndex - 2 > 0 ? entryIndex - 2 : 0;
            }

            float startPos = _childCollapseSize * maximizedIndex;
            // We don't want to adjust the position of the last entry.
            float offset = maximizedIndex > 0 && entryIndex < _scrollContent.childCount - 1 ? entry.rect.height / 2f : 0f;
            // Example: collapse size 100, entry index 5 of 8 children, entry height 400. Then
            // maximizedIndex is 3, startPos is 300, offset is 200 and center is 500.
            float center = startPos + offset;

            _scrollContent.anchoredPosition = new Vector2(_scrollContent.anchoredPosition.x, center);
        }

        private IEnumerator InternalCenterTo(ISelectionEntry entry, bool forcedOpen = false)
        {
            if(entry != null)
            {
                entry.ForceMaximized();
            }
            // Waits one frame so the forced-open layout changes can apply before the entry's rect
            // height is read.
            yield return null;

            CenterToItem(entry.RectTransform, forcedOpen);
        }

        public void SetSelected(ISelectionEntry selectedEntry)
        {
            // Ignores a selection that comes from an entry that is being dragged unless the list
            // itself is scrolling.
            if (selectedEntry == null || (selectedEntry.Dragging && !_scrolling))
            {
                return;
            }

            // Acts as a toggle. A closed entry opens and all other open entries close, while an
            // open entry just closes.
            if (!selectedEntry.IsMaximized)
            {
                selectedEntry.SetMaximized(true);

                // Need to see if any of the other entries are maximized and then collapse them.
                for (int i = 0; i < _entries.Count; i++)
                {
                    var e = _entries[i];
                    if (e != selectedEntry)
                    {
                        if (e.IsMaximized)
                        {
                            e.SetMaximized(false);
                        }
                    }
                }
            }
            else
            {
                selectedEntry.SetMaximized(false);
            }
        }

        /// <summary>
        /// Collapses every tracked entry, including ones that are already closed.
        /// </summary>
        public void Hide()
        {
            for (int i = 0; i < _entries.Count; i++)
            {
                _entries[i].SetMaximized(false);
            }
        }

        // Scroll Handlers
        private void OnBeginDrag(PointerEventData eventData)
        {
            // Marks the list as scrolling before forwarding, so SetSelected accepts selections for
            // the rest of this drag.
            _scrolling = true;
            _scroll.OnBeginDrag(eventData);
        }

        private void OnDrag(PointerEventData eventData)
        {
            _scroll.OnDrag(eventData);
        }

        private void OnEndDrag(PointerEventData eventData)
        {
            _scrolling = false;
            _scroll.OnEndDrag(eventData);
        }
    }
}
