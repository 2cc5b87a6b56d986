using System;

namespace fennerix
{
    /// <summary>
    /// Waits on the lock its owner guards the shared state with. Wait tests the state under that
    /// lock and Pulse takes the same lock, so a Pulse sent before Wait is not lost.
    /// </summary>
    internal class Condition
    {
        private object m_object;

        public Condition(object mutex)
        {
            m_object = mutex;
        }

        public void Wait(Func<bool> done)
        {
            lock (m_object) {
                while (!done()) {
                    System.Threading.Monitor.Wait(m_object);
                }
            }
        }

        public void Pulse()
        {
            lock (m_object) {
                System.Threading.Monitor.PulseAll(m_object);
            }
        }
    }
}
