using System;
using System.Windows.Forms;

namespace fennerix {
    /// <summary>
    /// Runs work on the UI thread. Main exists once InitializeMainThread has run on the thread that
    /// runs the message loop.
    /// </summary>
    internal class DispatchQueue {
        private static DispatchQueue m_main;
        private readonly Control m_control;

        public static DispatchQueue Main { get { return m_main; } }

        private DispatchQueue() {
            m_control = new Control();
            // Reading Handle creates the window on this thread, so posted work runs in its loop.
            var handle = m_control.Handle;
        }

        public static void InitializeMainThread() {
            m_main = new DispatchQueue();
        }

        /// <summary>
        /// Posts the action to the message loop and returns at once, even on the UI thread. Actions
        /// run in the order they were posted.
        /// </summary>
        public void Async(Action action) {
            m_control.BeginInvoke(action);
        }

        /// <summary>
        /// Runs the action on the UI thread and waits for it; on the UI thread it runs inline.
        /// </summary>
        public void Sync(Action action) {
            if (m_control.InvokeRequired) {
                m_control.Invoke(action);
            } else {
                action();
            }
        }
    }
}
