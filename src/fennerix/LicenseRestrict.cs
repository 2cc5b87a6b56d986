/*
 * Tracks how long the license has been in the Free state, and Check tells callers when the
 * free-trial interval has run out. Initialize registers this object as the license's listener and
 * applies the current state, and each later state change restarts or clears the timer.
 */
using System;

namespace fennerix
{
    internal class LicenseRestrict : LicenseListener
    {

        public enum Restrict
        {
            closeFreeTrialAccount
        }

        private int m_freeTrialinterval = 0;
        private DateTimeOffset? m_freeTrialStartDateTimeOffset = null;

        public void Initialize(License license, int freeTrialinterval)
        {
            license.Listener = this;
            m_freeTrialinterval = freeTrialinterval;
            StateChaned(license.State);
        }

        public Restrict? Check()
        {
            if (m_freeTrialStartDateTimeOffset.HasValue)
            {
                // The interval is in seconds: with 600, a Check made 601 seconds after entering
                // Free returns the restriction and restarts the clock, so the next restriction
                // comes no sooner than 600 seconds later.
                var fi = m_freeTrialStartDateTimeOffset.Value.Add(new TimeSpan(0, 0, m_freeTrialinterval));
                var now = DateTimeOffset.Now;

                if (fi < now)
                {
                    m_freeTrialStartDateTimeOffset = DateTimeOffset.Now;
                    return Restrict.closeFreeTrialAccount;
                }
            }

            return null;
        }

        public void licenseStateChanged(License sender, LicenseState oldState, LicenseState newState)
        {
            StateChaned(newState);
        }

        /// <summary>
        /// Entering Free again restarts the timer; any other state turns off the restriction.
        /// </summary>
        private void StateChaned(LicenseState newState)
        {
            switch (newState)
            {
                case LicenseState.Free:
                    m_freeTrialStartDateTimeOffset = DateTimeOffset.Now;
                    break;
                default:
                    m_freeTrialStartDateTimeOffset = null;
                    break;
            }
        }
    }
}
