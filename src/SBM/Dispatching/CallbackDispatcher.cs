/*
 * Dispatch only appends under a lock. Update swaps the filled list out and runs its callbacks in
 * order, on whichever thread calls Update.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SBM.Dispatching
{
    /// <summary>
    /// Queues callbacks from any thread and runs them on the main loop when <see cref="Update"/> is pumped.
    /// </summary>
    public class CallbackDispatcher
    {
        private readonly object _lock = new object();
        private List<Action> _queue = new List<Action>();
        private List<Action> _running = new List<Action>();

        public void Dispatch(Action action)
        {
            if (action == null)
            {
                return;
            }

            lock (_lock)
            {
                _queue.Add(action);
            }
        }

        public void Update()
        {
            lock (_lock)
            {
                // Swapping under the lock lets the callbacks run unlocked; any callbacks they
                // dispatch land in the other list and run on the next Update.
                List<Action> swap = _running;
                _running = _queue;
                _queue = swap;
            }

            for (int i = 0; i < _running.Count; i++)
            {
                try
                {
                    _running[i]();
                }
                catch (Exception e)
                {
                    // Logging instead of rethrowing lets the remaining callbacks still run.
                    Debug.LogException(e);
                }
            }

            // Cleared so the list is empty when it becomes the queue again.
            _running.Clear();
        }
    }
}
