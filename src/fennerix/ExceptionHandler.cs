/*
 * Shows an exception's message to the user, with at most one dialog open per handler instance. The
 * handler may be tied to a control, to a tool strip item, or to nothing. Show walks from that
 * control to its topmost parent, and if that parent is a Form that is not disposed, it uses the
 * form's Alert. Otherwise it falls back to a MessageBoxForm with no owner, titled with the
 * application name.
 */
using System;
using System.Windows.Forms;

namespace fennerix
{
    class ExceptionHandler
    {
        /// <summary>
        /// Set on entry to Show and cleared only when the dialog closes, or on the disposed-form
        /// path. While it is set, Show ignores new exceptions and never calls their closedHandler.
        /// </summary>
        bool m_showing = false;
        Control m_control = null;
        ToolStripItem m_toolStripItem = null;

        public ExceptionHandler()
        {

        }

        public ExceptionHandler(Control control)
        {
            m_control = control;
        }

        public ExceptionHandler(ToolStripItem toolStripItem)
        {
            m_toolStripItem = toolStripItem;
        }

        /// <summary>
        /// 例外処理のダイアログを表示する。
        /// </summary>
        /// <param name="e">Exception</param>
        /// <param name="closedHandler">完了時に呼ばれるハンドラ</param>
        public void Show(Exception e, System.Action closedHandler = null)
        {
            // to limit one exception handler
            if (!m_showing)
            {
                m_showing = true;

                Control control = null;
                if (m_control != null)
                {
                    control = m_control;
                }
                else if (m_toolStripItem != null)
                {
                    // For a tool strip item, the walk starts at the parent of the strip that owns
                    // the item.
                    control = m_toolStripItem.Owner.Parent;
                }

                for (var c = control; c != null; c = c.Parent)
                {
                    // Only the topmost control is examined. If it is not a Form, the loop breaks
                    // and the message box below is used.
                    if (c.Parent == null)
                    {
                        var form = c as Form;
                        if (form != null)
                        {
                            if (!form.IsDisposed)
                            {
                                // The callback runs closedHandler before it clears m_showing, so
                                // exceptions raised inside closedHandler are still ignored.
                                form.Alert(
                                    e.Message,
                                    () =>
                                    {
                                        if (closedHandler != null)
                                        {
                                            closedHandler();
                                        }
                                        m_showing = false;
                                    });
                                return;
                            }
                            else
                            {
                                // For a disposed form no dialog is shown; m_showing is cleared,
                                // so later errors from this handler are shown again.
                                m_showing = false;
                                if (closedHandler != null)
                                {
                                    closedHandler();
                                }
                                return;
                            }
                        }

                        break;
                    }
                }

                var messageBox = new MessageBoxForm();
                // This path is taken when there is no control, when the root has no Form, or when
                // the root is not a Form.
                messageBox.Show(
                    null, // owner
                    e.Message,
                    StringManager.Instance.Get(StringID.applicationName), // title
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error,
                    (DialogResult result) =>
                    {
                        // Here m_showing is cleared first, and closedHandler is posted to the main
                        // dispatch queue instead of running inside the dialog callback.
                        m_showing = false;
                        DispatchQueue.Main.Async(() =>
                        {
                            if (closedHandler != null)
                            {
                                closedHandler();
                            }
                        });
                    });

            }
        }
    }
}
