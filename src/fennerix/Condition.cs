using System;

namespace fennerix
{
    /// <summary>
    /// Waits on the lock its owner guards the shared state with. Wait tests the state under that
    /// lock and Pulse takes the same lock, so a Pulse sent before Wait is not lost.
    /// </summary>
    internal class Condition
    {
        private object m_mutex;

        public Condition(object mutex)
        {
            m_mutex = mutex;
        }

        public void Wait(Func<bool> done)
        {
            lock (m_mutex) {
                while (!done()) {
                    System.Threading.Monitor.Wait(m_mutex);
                }
            }
        }

        public void Pulse()
        {
            lock (m_mutex) {
                System.Threading.Monitor.PulseAll(m_mutex);
            }
        }
    }
}
