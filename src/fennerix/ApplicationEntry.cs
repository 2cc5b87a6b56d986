/*
 * Runs the program as a single instance. A named mutex is polled first, and a second copy exits at
 * once. The owner then sets up system info, visual styles, the exception handler, the application
 * object, the main form and the main-thread dispatch queue, and runs the form's message loop. If
 * SetRestart was called during the run, the executable is started again after the mutex is
 * disposed.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace fennerix {
    internal static class ApplicationEntry {
        private static bool m_restart;
        [STAThread]
        private static void Main(string[] args) {
            // The name joins the application name with a fixed suffix, so every copy of this
            // executable competes for the same mutex.
            using (var mutex = new Mutex(false, String.Format("{0}-{1}", Constants.APPLICATION_NAME, "4698b219-6558-4e76-8e1f-e480b18c5b1a"))) {
                var acquired = false;
                try {
                    // A timeout of zero polls without blocking, so a second instance returns
                    // immediately instead of waiting.
                    acquired = mutex.WaitOne(0, false);
                } catch (AbandonedMutexException) {
                    // An abandoned mutex still passes ownership to this thread, so startup goes on
                    // after a previous owner ended without releasing it.
                    acquired = true;
                }

                if (!acquired) {
                    return;
                }

                SystemInfos.Initialize();

                System.Windows.Forms.Application.EnableVisualStyles();
                System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);

                var exceptionHandler = new ExceptionHandler();
                var application = new global::fennerix.Application();
                var applicationForm = new ApplicationForm();

                DispatchQueue.InitializeMainThread();

                System.Windows.Forms.Application.ThreadException += (sender, e) => {
                    exceptionHandler.Show(e.Exception, null);
                };

                // When Initialize returns false, no form is shown and Main falls through to
                // dispose the mutex.
                if (application.Initialize(applicationForm)) {
                    if (args.Contains("-Embedding")) {
                        applicationForm.Activate(null);
                    }

                    System.Windows.Forms.Application.Run(applicationForm);
                }
            }

            // This is checked after the using block, so the mutex handle is already disposed when
            // the new process tries to acquire it.
            if (m_restart) {
                System.Diagnostics.Process.Start(
                    System.Reflection.Assembly.GetExecutingAssembly().Location
                );
            }
        }
        /**
         * restart.
         */
        public static void SetRestart() {
            // Only a flag is set here; the restart happens when Main reaches its end.
            m_restart = true;
        }
    }
}
