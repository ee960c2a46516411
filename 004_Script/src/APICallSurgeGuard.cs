/*
 * Throttles repeated calls per string key. Each key remembers the second of its last accepted
 * call, and IsReadyToCall accepts the key again only once more than the retry interval has passed.
 * Clear makes every key ready again.
 */
using System.Collections.Generic;
using System;

public class APICallSurgeGuard
    {
        private Dictionary<string, long> _requestedCallToTimeDic;
        /// <summary>
        /// Retry interval in seconds, used when the parameterless constructor is called; the other
        /// constructor overwrites it after this() has created the dictionary.
        /// </summary>
        private int _minRetryInSeconds = 10;

        public APICallSurgeGuard()
        {
            _requestedCallToTimeDic = new Dictionary<string, long>();
        }

        public APICallSurgeGuard(int minRetryTimeInSeconds)
            : this()
        {
            this._minRetryInSeconds = minRetryTimeInSeconds;
        }

        /// <summary>
        /// Check if the request is requested before _minRetryInSeconds.
        /// </summary>
        /// <param name="key">Key should be unique if you want to pair with specific request.</param>
        public bool IsReadyToCall(string key)
        {
            long lastRequestTimeInSeconds = 0;
            bool calledBefore = false;
            long nowInSeconds = (long)TimeSpan.FromTicks(DateTime.Now.Ticks).TotalSeconds;
            // The comparison is strict, so with the default of 10 a call accepted at 100 s is
            // refused at 110 and accepted at 111. A refused check leaves the stored time
            // unchanged, so retrying does not push the window further out.
            if (!this._requestedCallToTimeDic.TryGetValue(key, out lastRequestTimeInSeconds) || nowInSeconds > lastRequestTimeInSeconds + _minRetryInSeconds)
            {
                calledBefore = true;
                this._requestedCallToTimeDic[key] = nowInSeconds;
            }

            return calledBefore;
        }

        public void Clear()
        {
            this._requestedCallToTimeDic.Clear();
        }

    }
