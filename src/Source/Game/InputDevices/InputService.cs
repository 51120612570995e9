/*
 * Turns raw Unity input into three events, TouchDown, TouchDrag and TouchUp, each carrying an
 * InputEventData, and raises them from Tick once per frame. On mobile it follows fingers 0 and 1
 * by fingerId and ignores touches that begin over a UI element, remembering which fingers really
 * went down so drags and releases only follow a raised TouchDown. Elsewhere it reads the left
 * mouse button, or the controller's Accept when the controller reports connected. All paths share
 * _startDragPosition as the drag origin, and GetFirstUIElement reuses one PointerEventData and
 * result list for its UI raycasts.
 */
using System;
using SBM.Tickers;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Source.Game.InputDevices
{
    public sealed class InputService : ITickable, IInputService
    {
        private const int LeftMouseButton = 0;
        /// <summary>
        /// Mouse and controller events pass this value both as the finger id and as the touch
        /// count.
        /// </summary>
        private const int FingerIndex = 1;
        /// <summary>
        /// Only fingerIds 0 and 1 are handled; this is also the length of _touchDowns, which is
        /// indexed by fingerId.
        /// </summary>
        private const int MaxTouches = 2;

        /// <summary>
        /// Set after any finger's release in a Tick, so later touches in the same loop pass raise
        /// no drag; cleared at the start of every frame that has touches.
        /// </summary>
        private bool _releasedThisFrame;

        /// <summary>
        /// One origin shared by all fingers, so a second finger's Began overwrites the first's. The
        /// mouse path treats Vector3.zero as "no press pending".
        /// </summary>
        private Vector3 _startDragPosition;
        private EventSystem _eventSystem;
        private PointerEventData _pointerData;
        private System.Collections.Generic.List<RaycastResult> _raycastResults;
        private float _startDragTime;
        private ControllerInput _controllerInput;
        /// <summary>
        /// True for a fingerId from an accepted Began until its Ended or Canceled.
        /// </summary>
        private bool[] _touchDowns;

        public InputService(EventSystem eventSystem, ControllerInput controllerInput)
        {
            _eventSystem = eventSystem;
            _controllerInput = controllerInput;
            _pointerData = new PointerEventData(null);
            _raycastResults = new System.Collections.Generic.List<RaycastResult>();
            _touchDowns = new bool[MaxTouches];
        }
        /// <summary>
        /// Counts every touch, including ones over UI or with a fingerId of 2 or more, on any
        /// platform.
        /// </summary>
        public bool IsTouching
        {
            get { return Input.touchCount > 0; }
        }

        public void Dispose()
        {
            // After this, GetFirstUIElement always returns null, so touches are no longer filtered
            // by UI and mouse events carry no element.
            _eventSystem = null;
            _pointerData = null;
            _raycastResults = null;
        }

        public void Tick()
        {
            bool mobileInput = Application.isMobilePlatform;

            if (mobileInput == true)
            {
                int touchCount = Input.touchCount;

                if (touchCount > 0)
                {
                    _releasedThisFrame = false;
                    
                    for (int i = 0; i < touchCount; i++)
                    {
                        Touch touch = Input.GetTouch(i);

                        // Break rather than continue: the remaining touches in this frame's list
                        // are skipped, and _touchDowns is never indexed past its length.
                        if (touch.fingerId >= MaxTouches)
                        {
                            break;
                        }

                        TouchPhase phase = touch.phase;
                        // Unscaled time keeps timestamps moving when Time.timeScale is zero.
                        float time = Time.unscaledTime;

                        switch (phase)
                        {
                            case TouchPhase.Began:
                                // Recorded even when the touch starts over UI and raises no event.
                                _startDragPosition = touch.position;

                                GameObject firstElement = GetFirstUIElement(touch.position);

                                // A touch starting on UI leaves _touchDowns false, so its later
                                // Moved, Stationary, Ended and Canceled phases match no case and
                                // raise nothing.
                                if (firstElement == null)
                                {
                                    _touchDowns[touch.fingerId] = true;
                                    TouchDown?.Invoke(
                                        new InputEventData(
                                            touch.position, 
                                            touch.fingerId, 
                                            touchCount, 
                                            time,
                                            null));
                                }

                                break;
                            // If a guard fails, no other case matches this phase, so the touch is
                            // silently skipped this frame.
                            case TouchPhase.Moved when !_releasedThisFrame && _touchDowns[touch.fingerId]:
                            case TouchPhase.Stationary when !_releasedThisFrame && _touchDowns[touch.fingerId]:
                                TouchDrag?.Invoke(
                                    new InputEventData(
                                        touch.position, 
                                        touch.fingerId,
                                        _startDragPosition,
                                        touchCount, 
                                        time,
                                        null));
                                break;
                            // The guard keeps TouchUp paired with an earlier TouchDown for the
                            // same finger.
                            case TouchPhase.Ended when _touchDowns[touch.fingerId] == true:
                            case TouchPhase.Canceled when _touchDowns[touch.fingerId] == true:
                                _touchDowns[touch.fingerId] = false;
                                
                                TouchUp?.Invoke(
                                    new InputEventData(
                                        touch.position, 
                                        touch.fingerId, 
                                        touchCount, 
                                        time,
                                        null));
                                _releasedThisFrame = true;
                                break;
                        }
                    }
                }
            }
            else
            {
                // Mouse input is read only while no controller is connected.
                if (_controllerInput.IsConnected == false)
                {
                    // The mouse path does not filter UI; it passes the hit element so listeners
                    // decide. Without a TouchDown subscriber the origin is not recorded.
                    if (Input.GetMouseButtonDown(LeftMouseButton) == true && TouchDown != null)
                    {
                        _startDragPosition = Input.mousePosition;
                        _startDragTime = Time.unscaledTime;

                        TouchDown(new InputEventData(
                            _startDragPosition, 
                            FingerIndex, 
                            FingerIndex,
                            _startDragTime,
                            GetFirstUIElement(Input.mousePosition)));
                    }

                    // GetMouseButton is also true in the press frame, so that frame raises both
                    // TouchDown and TouchDrag.
                    if (Input.GetMouseButton(LeftMouseButton) == true && TouchDrag != null)
                    {
                        TouchDrag(new InputEventData(
                            Input.mousePosition, 
                            FingerIndex,
                            _startDragPosition,
                            FingerIndex, 
                            Time.unscaledTime,
                            GetFirstUIElement(Input.mousePosition)));
                    }

                    // Fires once per press: a non-zero origin shows a press is pending, and the
                    // button being up or not held ends it.
                    if (_startDragPosition != Vector3.zero &&
                        (Input.GetMouseButtonUp(LeftMouseButton) == true ||
                        Input.GetMouseButton(LeftMouseButton) == false))
                    {
                        if (TouchUp != null)
                        {
                            // Cleared before raising TouchUp so the next frames do not repeat the
                            // release.
                            _startDragPosition = Vector3.zero;
                            
                            TouchUp(new InputEventData(
                                Input.mousePosition, 
                                FingerIndex, 
                                FingerIndex,
                                Time.unscaledTime,
                                GetFirstUIElement(Input.mousePosition)));
                        }
                    }
                }
                else
                {
                    // Controller events carry Vector2.zero, no UI element and a final true
                    // argument; _startDragPosition is not set here.
                    if (_controllerInput.Accept() == true && TouchDown != null)
                    {
                        _startDragTime = Time.unscaledTime;
                        
                        TouchDown(new InputEventData(
                            Vector2.zero, 
                            FingerIndex, 
                            FingerIndex,
                            _startDragTime,
                            null, 
                            true));
                    }

                    // Accept is called a second time with the same test as the press, so a frame
                    // that raises TouchDown can also raise TouchDrag.
                    if (_controllerInput.Accept() == true && TouchDrag != null)
                    {
                        TouchDrag(new InputEventData(
                            Vector2.zero, 
                            FingerIndex,
                            _startDragPosition,
                            FingerIndex, 
                            Time.unscaledTime,
                            null, 
                            true));
                    }

                    // This release reads the mouse button and the origin left by the mouse path,
                    // since the controller path never writes it.
                    if (_startDragPosition != Vector3.zero &&
                        (Input.GetMouseButtonUp(LeftMouseButton) == true ||
                        Input.GetMouseButton(LeftMouseButton) == false))
                    {
                        if (TouchUp != null)
                        {
                            _startDragPosition = Vector3.zero;
                            
                            TouchUp(new InputEventData(
                                Vector2.zero, 
                                FingerIndex, 
                                FingerIndex,
                                Time.unscaledTime,
                                null,
                                true));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Raycasts through all of the event system's raycasters at the pointer and returns the
        /// GameObject of the first valid hit in RaycastAll's order, or null when nothing is hit or
        /// after Dispose.
        /// </summary>
        private GameObject GetFirstUIElement(Vector3 pointerPosition)
        {
            GameObject firstElement = null;

            if (_eventSystem != null && _raycastResults != null && _pointerData != null)
            {
                // The shared pointer data and list are overwritten on each call rather than
                // allocated anew.
                _pointerData.position = pointerPosition;
                _raycastResults.Clear();
                
                _eventSystem.RaycastAll(_pointerData, _raycastResults);
                
                if (_raycastResults.Count > 0)
                {
                    for (int i = 0; i < _raycastResults.Count; i++)
                    {
                        if (_raycastResults[i].isValid == true)
                        {
                            firstElement = _raycastResults[i].gameObject;
                            break;
                        }
                    }
                }
            }

            return firstElement;
        }

        /// <summary>
        /// Raised with null checks, so having no subscribers is allowed; on the mouse and
        /// controller paths a missing subscriber also skips that event's side effects.
        /// </summary>
        public event Action<InputEventData> TouchDown;
        public event Action<InputEventData> TouchUp;
        public event Action<InputEventData> TouchDrag;
    }
}
