/*
 * Creates and shows Windows toast notifications by calling the Windows Runtime directly through
 * combase.dll, without projected WinRT types. Initialize looks up two activation factories and
 * makes a notifier for Constants.APPLICATION_ID. CreateToastNotification parses XML into a runtime
 * XmlDocument and hands that document's IXmlDocument pointer to the toast factory. Show passes the
 * result to the notifier. Initialize must have succeeded first, because CreateToastNotification
 * and Show use the two fields without a null check. Every HSTRING made by CreateString is freed in
 * a finally block.
 */
using System;
using System.Runtime.InteropServices;

namespace fennerix
{
    /// <summary>
    /// The Windows Runtime toast service (Windows.UI.Notifications, through combase.dll).
    /// </summary>
    class WinRT
    {
        /// <summary>
        /// Notifier bound to the application ID. It is null until Initialize succeeds and is set
        /// back to null when Initialize fails.
        /// </summary>
        private IToastNotifier m_notifier;
        /// <summary>
        /// Factory that CreateToastNotification uses to turn an IXmlDocument pointer into a toast.
        /// </summary>
        private IToastNotificationFactory m_toastFactory;

        /// <summary>
        /// Gets this application's toast notifier. Returns false where the Windows Runtime or its
        /// toast service is absent; the program then runs without toasts.
        /// </summary>
        public bool Initialize()
        {
            // Failing HRESULTs become exceptions through Marshal.ThrowExceptionForHR, and a failed
            // cast to a declared interface throws InvalidCastException. Both land in the catch
            // below. For example, if the notifier is created but the second factory lookup throws,
            // the notifier is cleared too, so no half-initialized state is left.
            try
            {
                var manager = (IToastNotificationManagerStatics)GetActivationFactory(
                    "Windows.UI.Notifications.ToastNotificationManager", typeof(IToastNotificationManagerStatics).GUID);
                // The HSTRING belongs to this method, and the finally block frees it even when
                // CreateToastNotifierWithId throws.
                var appId = CreateString(Constants.APPLICATION_ID);
                try
                {
                    m_notifier = manager.CreateToastNotifierWithId(appId);
                }
                finally
                {
                    WindowsDeleteString(appId);
                }
                m_toastFactory = (IToastNotificationFactory)GetActivationFactory(
                    "Windows.UI.Notifications.ToastNotification", typeof(IToastNotificationFactory).GUID);
                return true;
            }
            catch (Exception)
            {
                m_notifier = null;
                m_toastFactory = null;
                return false;
            }
        }

        /// <summary>
        /// This is false before any Initialize call. Afterwards it matches the last call's result,
        /// because the catch clears both fields together.
        /// </summary>
        public bool IsInitialized
        {
            get { return m_notifier != null && m_toastFactory != null; }
        }

        /// <summary>
        /// Builds a toast from its XML content.
        /// </summary>
        internal IToastNotification CreateToastNotification(string xml)
        {
            // The document is created with its default constructor. The cast to IXmlDocumentIO
            // goes through the runtime-callable wrapper's QueryInterface, and malformed XML makes
            // LoadXml throw.
            var document = ActivateInstance("Windows.Data.Xml.Dom.XmlDocument");
            var text = CreateString(xml);
            try
            {
                ((IXmlDocumentIO)document).LoadXml(text);
            }
            finally
            {
                WindowsDeleteString(text);
            }
            // The factory takes the document's IXmlDocument pointer.
            var unknown = Marshal.GetIUnknownForObject(document);
            var xmlDocument = IntPtr.Zero;
            try
            {
                var iid = IID_IXmlDocument;
                Marshal.ThrowExceptionForHR(Marshal.QueryInterface(unknown, ref iid, out xmlDocument));
                return m_toastFactory.CreateToastNotification(xmlDocument);
            }
            finally
            {
                if (xmlDocument != IntPtr.Zero)
                {
                    Marshal.Release(xmlDocument);
                }
                Marshal.Release(unknown);
            }
        }

        internal void Show(IToastNotification notification)
        {
            m_notifier.Show(notification);
        }

        /// <summary>
        /// Interface ID that CreateToastNotification asks of the document's IUnknown.
        /// </summary>
        private static readonly Guid IID_IXmlDocument = new Guid("F7F3A506-1E87-42D6-BCFB-B8C809FA5494");

        /// <summary>
        /// Returns the activation factory of the named runtime class for the interface ID given.
        /// Callers cast the result to the interface whose GUID they passed in. The class name
        /// exists only as a temporary HSTRING, and a failing HRESULT throws after that HSTRING is
        /// deleted.
        /// </summary>
        private static object GetActivationFactory(string className, Guid iid)
        {
            var name = CreateString(className);
            try
            {
                object factory;
                Marshal.ThrowExceptionForHR(RoGetActivationFactory(name, ref iid, out factory));
                return factory;
            }
            finally
            {
                WindowsDeleteString(name);
            }
        }

        /// <summary>
        /// Activates the named runtime class with its default constructor. It has the same HSTRING
        /// and error handling as GetActivationFactory.
        /// </summary>
        private static object ActivateInstance(string className)
        {
            var name = CreateString(className);
            try
            {
                object instance;
                Marshal.ThrowExceptionForHR(RoActivateInstance(name, out instance));
                return instance;
            }
            finally
            {
                WindowsDeleteString(name);
            }
        }

        /// <summary>
        /// The length is text.Length, in UTF-16 code units, which matches the Unicode marshaling of
        /// the import. A null text throws at text.Length before any native call. The caller owns
        /// the returned HSTRING and must pass it to WindowsDeleteString.
        /// </summary>
        private static IntPtr CreateString(string text)
        {
            IntPtr hstring;
            Marshal.ThrowExceptionForHR(WindowsCreateString(text, (uint)text.Length, out hstring));
            return hstring;
        }

        [DllImport("combase.dll")]
        private static extern int RoGetActivationFactory(IntPtr activatableClassId, [In] ref Guid iid,
            [MarshalAs(UnmanagedType.IUnknown)] out object factory);

        [DllImport("combase.dll")]
        private static extern int RoActivateInstance(IntPtr activatableClassId,
            [MarshalAs(UnmanagedType.IUnknown)] out object instance);

        /// <summary>
        /// CharSet.Unicode marshals the string as UTF-16, the encoding WindowsCreateString reads.
        /// </summary>
        [DllImport("combase.dll", CharSet = CharSet.Unicode)]
        private static extern int WindowsCreateString(string sourceString, uint length, out IntPtr hstring);

        [DllImport("combase.dll")]
        private static extern int WindowsDeleteString(IntPtr hstring);
    }

    // Windows Runtime interfaces, declared up to the last method this program calls.

    [ComImport, Guid("50AC103F-D235-4598-BBEF-98FE4D1A3AD4"), InterfaceType(ComInterfaceType.InterfaceIsIInspectable)]
    interface IToastNotificationManagerStatics
    {
        /// <summary>
        /// COM interop calls methods by their position after the three IInspectable slots. This
        /// member is never called, but it keeps CreateToastNotifierWithId in the right slot, and
        /// the same rule holds for every declaration below.
        /// </summary>
        IntPtr CreateToastNotifier();
        /// <summary>
        /// applicationId is an HSTRING, which the caller creates and frees.
        /// </summary>
        IToastNotifier CreateToastNotifierWithId(IntPtr applicationId);
    }

    [ComImport, Guid("75927B93-03F3-41EC-91D3-6E5BAC1B38E7"), InterfaceType(ComInterfaceType.InterfaceIsIInspectable)]
    interface IToastNotifier
    {
        void Show(IToastNotification notification);
    }

    [ComImport, Guid("04124B20-82C6-4229-B109-FD9ED4662B53"), InterfaceType(ComInterfaceType.InterfaceIsIInspectable)]
    interface IToastNotificationFactory
    {
        /// <summary>
        /// content is a raw IXmlDocument pointer, which is why CreateToastNotification runs
        /// QueryInterface itself.
        /// </summary>
        IToastNotification CreateToastNotification(IntPtr content);
    }

    [ComImport, Guid("6CD0E74E-EE65-4489-9EBF-CA43E87BA637"), InterfaceType(ComInterfaceType.InterfaceIsIInspectable)]
    interface IXmlDocumentIO
    {
        /// <summary>
        /// xml is an HSTRING, which the caller creates and frees.
        /// </summary>
        void LoadXml(IntPtr xml);
    }

    /// <summary>
    /// The add_* methods return the event registration token.
    /// </summary>
    [ComImport, Guid("997E2675-059E-4E60-8B06-1760917C8B80"), InterfaceType(ComInterfaceType.InterfaceIsIInspectable)]
    interface IToastNotification
    {
        /// <summary>
        /// Members declared as IntPtr are unused slot placeholders. Their position matters, not
        /// their signature.
        /// </summary>
        IntPtr get_Content();
        void put_ExpirationTime(IntPtr value);
        IntPtr get_ExpirationTime();
        long add_Dismissed(IToastDismissedHandler handler);
        /// <summary>
        /// Takes the token returned by add_Dismissed.
        /// </summary>
        void remove_Dismissed(long token);
        long add_Activated(IToastActivatedHandler handler);
        void remove_Activated(long token);
        long add_Failed(IToastFailedHandler handler);
    }

    /// <summary>
    /// TypedEventHandler&lt;ToastNotification, object&gt;
    /// </summary>
    [ComImport, Guid("AB54DE2D-97D9-5528-B6AD-105AFE156530"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface IToastActivatedHandler
    {
        /// <summary>
        /// The handler interfaces derive from IUnknown only, so Invoke is the first slot after
        /// IUnknown's three. Sender and arguments arrive as raw pointers.
        /// </summary>
        void Invoke(IntPtr sender, IntPtr args);
    }

    /// <summary>
    /// TypedEventHandler&lt;ToastNotification, ToastDismissedEventArgs&gt;
    /// </summary>
    [ComImport, Guid("61C2402F-0ED0-5A18-AB69-59F4AA99A368"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface IToastDismissedHandler
    {
        void Invoke(IntPtr sender, IntPtr args);
    }

    /// <summary>
    /// TypedEventHandler&lt;ToastNotification, ToastFailedEventArgs&gt;
    /// </summary>
    [ComImport, Guid("95E3E803-C969-5E3A-9753-EA2AD22A9A33"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface IToastFailedHandler
    {
        void Invoke(IntPtr sender, IntPtr args);
    }
}
