/*
 * Estimates the current server time by storing the last server timestamp and the local real time
 * it arrived, then adding the seconds elapsed since.
 */
using UnityEngine;

namespace Source.Core.Caches
{
    public sealed class ServerTime
    {
        private long _serverTimestamp;
        private float _gameTimestamp;

        public ServerTime()
        {
        }

        public long ServerTimestamp
        {
            get { return _serverTimestamp; }
            set
            {
                _serverTimestamp = value;
                _gameTimestamp = Time.realtimeSinceStartup;
            }
        }

        public bool TryGetServerTime(out long unixTime)
        {
            // Zero means no timestamp has been set yet. For example, a value of 1000 read 2.7 s
            // later gives 1000 + 2 = 1002.
            if (_serverTimestamp != 0)
            {
                var delta = Time.realtimeSinceStartup - _gameTimestamp;
                unixTime = _serverTimestamp + (long)delta;
                return true;
            }

            unixTime = 0;
            return false;
        }
    }
}
