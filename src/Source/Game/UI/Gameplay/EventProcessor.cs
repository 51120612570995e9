using NorviRio.Core;
using Source.Core.ZalbenexClientService;
using System;
using System.Collections.Generic;
using SBM.Tickers;
using Source.Game.UI.Menus.Settings;
using UnityEngine;

namespace Source.Game.UI.Gameplay
{
    /// <summary>
    /// This is for events on the HUD that should be queued and run individually. This includes:
    ///     1. Kill Feed
    ///     2. Objective Capture
    ///     3. Multikill
    ///     4. Awards (On top of kill feed)
    /// </summary>
    public abstract class EventProcessor<IEvent> : ITickable, IDisposable where IEvent : class
    {
        private float _eventReadyTimer;
        private Queue<IEvent> _eventQueue;
        private bool _processingEvents;
        private bool _firstEvent;

        private float _presentDelay;
        private float _exitDelay;

        private GameStateChangedSignal _gameStateChangeSignal;
        protected GameState _gameState;
        private ShowImmersionModeSignal _showImmersionModeSignal;
        protected bool _showImmersionMode;

        /// <summary>
        /// Delays are in seconds and are compared against a timer advanced by Time.deltaTime.
        /// </summary>
        public EventProcessor(float presentDelay, float exitDelay, GameStateChangedSignal gameStateChangedSignal, ShowImmersionModeSignal showImmersionModeSignal)
        {
            _presentDelay = presentDelay;
            _exitDelay = exitDelay;
            _gameStateChangeSignal = gameStateChangedSignal;
            _showImmersionModeSignal = showImmersionModeSignal;
            _eventQueue = new Queue<IEvent>();
            _firstEvent = true;
            _showImmersionMode = false;

            if(_gameStateChangeSignal != null) _gameStateChangeSignal.Event += OnGameStateChanged;
            if (_showImmersionModeSignal != null) _showImmersionModeSignal.Event += OnShowImmersionMode;
        }

        /// <summary>
        /// Makes sure that memory is cleared when the GameView unloads.
        /// </summary>
        public virtual void Dispose()
        {
            if (_eventQueue != null)
            {
                _eventQueue.Clear();
            }

            if(_gameStateChangeSignal != null) _gameStateChangeSignal.Event -= OnGameStateChanged;
            if (_showImmersionModeSignal != null) _showImmersionModeSignal.Event -= OnShowImmersionMode;
            // From here on Tick, AddEvent and ClearEvents do nothing.
            _eventQueue = null;
        }

        /// <summary>
        /// This is the method that processes the queue of events.
        /// </summary>
        public void Tick()
        {
            if (_eventQueue != null)
            {
                if (_eventQueue.Count > 0)
                {
                    _processingEvents = true;

                    // The first event of a burst is shown at once; later ones follow presentDelay
                    // apart. With presentDelay 2 the events show at 0, 2 and 4 seconds.
                    if (_eventReadyTimer >= _presentDelay || _firstEvent)
                    {
                        _eventReadyTimer = 0;
                        var _event = _eventQueue.Dequeue();

                        // A null entry is still dequeued and resets the timer, so it uses up one
                        // presentDelay slot without showing anything.
                        if (_event != null)
                        {
                            OnEventReady(_event);
                        }

                        _firstEvent = false;
                    }
                    else
                    {
                        _eventReadyTimer += Time.deltaTime;
                    }
                }
                else if (_processingEvents && _eventQueue.Count == 0)
                {
                    // The timer restarts when the last event is shown, so OnEventQueueEmpty runs
                    // presentDelay + exitDelay after it. With 2 and 1 that is 3 seconds.
                    if (_eventReadyTimer >= _presentDelay + _exitDelay)
                    {
                        OnEventQueueEmpty();
                        _processingEvents = false;
                        _eventReadyTimer = 0;
                        // Resetting this lets the next burst start without waiting.
                        _firstEvent = true;
                    }
                    else
                    {
                        _eventReadyTimer += Time.deltaTime;
                    }
                }
            }
        }

        /// <summary>
        /// Public method to add an event to the queue.
        /// </summary>
        public void AddEvent(IEvent data)
        {
            // Events added while immersion mode is on are dropped, not kept for later.
            if (_eventQueue != null && !_showImmersionMode)
            {
                _eventQueue.Enqueue(data);
            }
        }

        /// <summary>
        /// Public method to remove all events from the queue.
        /// </summary>
        public void ClearEvents()
        {
            if (_eventQueue != null)
            {
                _eventQueue.Clear();
            }
        }

        /// <summary>
        /// Clear all events and kill GameObjects again on round end.
        /// </summary>
        private void OnGameStateChanged(GameState gameState)
        {
            _gameState = gameState;

            // ClearEvents drops pending events and KillEvents hides the ones already shown.
            // _processingEvents is left as it is, so OnEventQueueEmpty can still run after the
            // delay.
            if (_gameState == GameState.GameOver)
            {
                ClearEvents();
                KillEvents();
            }
        }

        /// <summary>
        /// Abstract method to hide the events when the round ends.
        /// </summary>
        protected abstract void KillEvents();

        /// <summary>
        /// Abstract method for the implementation of this class.
        /// </summary>
        protected abstract void OnEventReady(IEvent gameEvent);

        /// <summary>
        /// Run a class or method when the entire queue of events is empty.
        /// </summary>
        protected abstract void OnEventQueueEmpty();

        /// <summary>
        /// Listens for the game mode to turn immersion mode on or off.
        /// </summary>
        private void OnShowImmersionMode(bool show)
        {
            _showImmersionMode = show;
            // Switching either on or off empties the queue.
            ClearEvents();
        }
    }
}
