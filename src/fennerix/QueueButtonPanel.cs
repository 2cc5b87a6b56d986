using System;
using System.Drawing;
using System.Windows.Forms;

namespace fennerix
{
    /// <summary>
    /// The button bar on top of the request queue. Dragging it up or down resizes the queue; the
    /// height is read from and written to the listener, which also clamps it.
    /// </summary>
    internal class QueueButtonPanel : Panel
    {
        private QueueButtonPanelListener m_listener;
        /// <summary>
        /// Screen Y and queue height when the drag started; null while not dragging.
        /// </summary>
        private int? m_dragStartY;
        private int m_dragStartHeight;

        public QueueButtonPanel()
        {
            Cursor = Cursors.SizeNS;
        }

        /// <summary>
        /// A null listener stops resizing.
        /// </summary>
        public void Set(QueueButtonPanelListener listener)
        {
            m_listener = listener;
            m_dragStartY = null;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Button == MouseButtons.Left && m_listener != null)
            {
                // Screen coordinates, because the panel itself moves while the queue is resized.
                m_dragStartY = PointToScreen(e.Location).Y;
                m_dragStartHeight = m_listener.GetQueueHeight(this);
                Capture = true;
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (m_dragStartY.HasValue && m_listener != null)
            {
                // The queue sits at the bottom of the window, so dragging up makes it taller.
                var delta = PointToScreen(e.Location).Y - m_dragStartY.Value;
                m_listener.SetQueueHeight(this, m_dragStartHeight - delta);
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            m_dragStartY = null;
            Capture = false;
        }
    }
}
