/*
 * Receives Windows toast-notification activations as a COM local server and passes each one to a
 * callback on the main dispatch queue. Register publishes the class to COM and stores the
 * callback, Unregister withdraws both, and Activate forwards the invoked arguments and user
 * inputs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace fennerix
{
    [Guid("494D4D32-DFC6-4658-A2C6-FA03427920AD")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces(typeof(INotificationActivationCallback))]
    public class ToastNotificationActivator : INotificationActivationCallback
    {

        private static int? m_cookie;
        private static Action<string, Dictionary<string, string>> m_action;

        public static void Register(Action<string, Dictionary<string, string>> action)
        {
            m_cookie = new RegistrationServices().RegisterTypeForComClients(typeof(ToastNotificationActivator), RegistrationClassContext.LocalServer, RegistrationConnectionType.MultipleUse);
            m_action = action;
        }

        public static void Unregister()
        {
            if (m_cookie.HasValue)
            {
                new RegistrationServices().UnregisterTypeForComClients(m_cookie.Value);
                m_cookie = null;
                m_action = null;
            }
        }

        public void Activate(string appUserModelId, string invokedArgs, NOTIFICATION_USER_INPUT_DATA[] data, uint dataCount)
        {
            DispatchQueue.Main.Async(() =>
            {
                // The callback is read when the dispatched block runs, not when Activate is
                // called, so an Unregister in between drops the activation.
                var action = m_action;
                if (action == null)
                {
                    return;
                }
                // Only the first dataCount entries are used; a null data array gives a null
                // dictionary.
                var inputs = data?.Take((int)dataCount).ToDictionary(x => x.Key, x => x.Value);
                action(invokedArgs, inputs);
            });
        }
    }
}
