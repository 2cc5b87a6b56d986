using System;
using System.Security;
using System.Threading;

namespace fennerix
{
    /// <summary>
    /// A Windows toast with a title and a message.
    /// </summary>
    class Toast
    {
        private readonly WinRT m_winRT;

        public Toast(WinRT winRT)
        {
            m_winRT = winRT;
        }

        /// <summary>
        /// Shows the toast. result gets true when the user clicks it, false when it is dismissed
        /// or fails, on the main thread. Without the toast service nothing is shown and result is
        /// not called.
        /// </summary>
        public void Notify(string title, string message, Action<bool> result)
        {
            if (m_winRT == null || m_winRT.IsInitialized == false)
            {
                return;
            }
            var xml = "<toast><visual><binding template=\"ToastText02\">" +
                "<text id=\"1\">" + SecurityElement.Escape(title) + "</text>" +
                "<text id=\"2\">" + SecurityElement.Escape(message) + "</text>" +
                "</binding></visual></toast>";
            var notification = m_winRT.CreateToastNotification(xml);
            var handler = new Handler(result);
            notification.add_Activated(handler);
            notification.add_Dismissed(handler);
            notification.add_Failed(handler);
            m_winRT.Show(notification);
        }

        private class Handler : IToastActivatedHandler, IToastDismissedHandler, IToastFailedHandler
        {
            private Action<bool> m_result;

            public Handler(Action<bool> result)
            {
                m_result = result;
            }

            void IToastActivatedHandler.Invoke(IntPtr sender, IntPtr args) => Done(true);
            void IToastDismissedHandler.Invoke(IntPtr sender, IntPtr args) => Done(false);
            void IToastFailedHandler.Invoke(IntPtr sender, IntPtr args) => Done(false);

            /// <summary>
            /// Windows calls the handlers on its own threads; only the first event is passed on.
            /// </summary>
            private void Done(bool activated)
            {
                var result = Interlocked.Exchange(ref m_result, null);
                if (result != null)
                {
                    DispatchQueue.Main.Async(() => result(activated));
                }
            }
        }
    }
}
