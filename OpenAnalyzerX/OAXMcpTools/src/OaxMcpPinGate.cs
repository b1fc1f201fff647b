using System;
using System.Security.Cryptography;

namespace OAXMcpTools
{
    /// <summary>
    /// The pairing of a client session with this instance: the user reads a 5-digit pin in the
    /// program and the client gives it. The first session that gives it holds the line; while it
    /// does, no other session can pair. Too many wrong pins lock the gate until the user issues a
    /// new pin.
    /// </summary>
    public sealed class OaxMcpPinGate
    {
        public const int MaxAttempts = 5;

        private readonly object _gate = new();
        private string _pin;
        private int _attemptsLeft = MaxAttempts;
        private bool _locked;
        private string _holder;
        private DateTime? _holderSince;

        public OaxMcpPinGate()
        {
            _pin = NewPin();
        }

        /// <summary>Raised after the pin, the lock or the holder of the line changed.</summary>
        public event EventHandler Changed;

        public string Pin
        {
            get { lock (_gate) { return _pin; } }
        }

        public bool IsLocked
        {
            get { lock (_gate) { return _locked; } }
        }

        /// <summary>The session holding the line, or null when it is free.</summary>
        public string HolderSessionId
        {
            get { lock (_gate) { return _holder; } }
        }

        /// <summary>When the holder paired (UTC), or null when the line is free.</summary>
        public DateTime? HolderSince
        {
            get { lock (_gate) { return _holderSince; } }
        }

        public bool IsSessionUnlocked(string sessionId)
        {
            lock (_gate)
            {
                return !string.IsNullOrEmpty(sessionId) && string.Equals(_holder, sessionId, StringComparison.Ordinal);
            }
        }

        public OaxUnlockResult TryUnlock(string sessionId, string pin)
        {
            OaxUnlockResult result;
            var changed = false;

            lock (_gate)
            {
                if (string.IsNullOrEmpty(sessionId))
                {
                    return new OaxUnlockResult { Status = OaxUnlockStatus.WrongPin, AttemptsLeft = _attemptsLeft };
                }

                if (string.Equals(_holder, sessionId, StringComparison.Ordinal))
                {
                    return new OaxUnlockResult { Status = OaxUnlockStatus.Unlocked, AttemptsLeft = _attemptsLeft };
                }

                // Another session's line is not contested by guessing: no attempt is counted.
                if (_holder is not null)
                {
                    return new OaxUnlockResult { Status = OaxUnlockStatus.LineHeldElsewhere, AttemptsLeft = _attemptsLeft };
                }

                if (_locked)
                {
                    return new OaxUnlockResult { Status = OaxUnlockStatus.Locked, AttemptsLeft = 0 };
                }

                if (pin is not null && CryptographicOperations.FixedTimeEquals(
                        System.Text.Encoding.ASCII.GetBytes(pin), System.Text.Encoding.ASCII.GetBytes(_pin)))
                {
                    _holder = sessionId;
                    _holderSince = DateTime.UtcNow;
                    _attemptsLeft = MaxAttempts;
                    changed = true;
                    result = new OaxUnlockResult { Status = OaxUnlockStatus.Unlocked, AttemptsLeft = _attemptsLeft };
                }
                else
                {
                    _attemptsLeft--;

                    if (_attemptsLeft <= 0)
                    {
                        _attemptsLeft = 0;
                        _locked = true;
                        changed = true;
                        result = new OaxUnlockResult { Status = OaxUnlockStatus.LockedNow, AttemptsLeft = 0 };
                    }
                    else
                    {
                        result = new OaxUnlockResult { Status = OaxUnlockStatus.WrongPin, AttemptsLeft = _attemptsLeft };
                    }
                }
            }

            if (changed)
            {
                RaiseChanged();
            }

            return result;
        }

        /// <summary>
        /// Issues a new pin at the user's request; this also lifts a lockout. A session that holds
        /// the line keeps it.
        /// </summary>
        public void Regenerate()
        {
            lock (_gate)
            {
                _pin = NewPin();
                _attemptsLeft = MaxAttempts;
                _locked = false;
            }

            RaiseChanged();
        }

        /// <summary>
        /// A session went away: if it held the line, the line is free again.
        /// </summary>
        public void ForgetSession(string sessionId)
        {
            lock (_gate)
            {
                if (string.IsNullOrEmpty(sessionId) || !string.Equals(_holder, sessionId, StringComparison.Ordinal))
                {
                    return;
                }

                _holder = null;
                _holderSince = null;
            }

            RaiseChanged();
        }

        /// <summary>
        /// The user cut the coupling: the line is freed and a new pin issued, so the client that held
        /// it cannot simply pair again. Returns whether a line was held.
        /// </summary>
        public bool ReleaseLineAndReissuePin()
        {
            bool released;

            lock (_gate)
            {
                released = _holder is not null;

                if (!released)
                {
                    return false;
                }

                _holder = null;
                _holderSince = null;
                _pin = NewPin();
                _attemptsLeft = MaxAttempts;
                _locked = false;
            }

            RaiseChanged();
            return released;
        }

        private void RaiseChanged()
        {
            Changed?.Invoke(this, EventArgs.Empty);
        }

        private static string NewPin()
        {
            return RandomNumberGenerator.GetInt32(0, 100000).ToString("D5", System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
