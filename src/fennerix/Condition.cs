namespace fennerix
{
    /// <summary>
    /// Pulse wakes at most one thread already waiting. A Pulse sent before Wait is lost.
    /// </summary>
    internal class Condition
    {
        private object m_object = new object();

        public void Wait()
        {
            lock (m_object) {
                System.Threading.Monitor.Wait(m_object);
            }
        }

        public void Pulse()
        {
            lock (m_object) {
                System.Threading.Monitor.Pulse(m_object);
            }
        }
    }
}
