/*
 * Shows a request queue in an owner-drawn details list. Setup registers the view as the queue's
 * listener and loads its rows, each change the queue reports reloads them and rechecks the timer,
 * and Cleanup unregisters and empties the list. The row count, index and item lookups all read the
 * current queue, and DrawItem asks the queue for each request's state to fill the status and
 * progress columns. The half-second timer only invalidates the control, so progress text is
 * redrawn while some request is processing.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace fennerix
{
    /// <summary>
    /// Lists the requests of one StorageRequestQueue with their state and progress. It follows the
    /// queue as its listener and repaints on a timer while any request is processing, because
    /// progress changes are not notified.
    /// </summary>
    internal class RequestQueueListView : OwnerDrawListView<StorageRequest>, StorageRequestQueueListener
    {
        /// <summary>
        /// Null before Setup and after Cleanup; ItemCount and ItemIndex then report an empty list.
        /// </summary>
        private StorageRequestQueue m_queue;
        /// <summary>
        /// Started and stopped only through UpdateTimer; disposed in Dispose(bool).
        /// </summary>
        private readonly Timer m_timer = new Timer();
        /// <summary>
        /// Kept so DrawItem can tell the columns apart by reference and ApplyLanguage can relabel
        /// them.
        /// </summary>
        private readonly ColumnHeader m_requestHeader;
        private readonly ColumnHeader m_statusHeader;
        private readonly ColumnHeader m_progressHeader;

        public RequestQueueListView() : base(false)
        {
            base.MultiSelect = true;
            // The column widths scale with DPI, as in StorageListView.
            var scale = ControlExtensions.GetCurrentScale(this).Width;
            // At a scale of 1.5, for example, the columns become 900, 225 and 225 pixels; the int
            // cast drops any fraction.
            m_requestHeader = base.Columns.Add("", (int)(600 * scale), HorizontalAlignment.Left);
            m_statusHeader = base.Columns.Add("", (int)(150 * scale), HorizontalAlignment.Left);
            m_progressHeader = base.Columns.Add("", (int)(150 * scale), HorizontalAlignment.Right);
            // Two repaints a second while enabled; setting the interval does not start the timer.
            m_timer.Interval = 500;
            // A tick only repaints; the progress shown is read from the requests at paint time.
            m_timer.Tick += (sender, e) => Invalidate();
            // Fills the header texts, which are created empty above.
            ApplyLanguage();
        }

        /// <summary>
        /// Shows the requests of the given queue; the caller calls Cleanup before switching to
        /// another queue.
        /// </summary>
        public void Setup(StorageRequestQueue queue)
        {
            // Stored before UpdateTimer, which reads it to find a processing request.
            m_queue = queue;
            // Cleanup removes this registration.
            m_queue.Add(this);
            // Null passes no selection, unlike the change handler, which passes the current
            // selection.
            Reload(null);
            UpdateTimer();
        }

        /// <summary>
        /// Stops following the queue; does nothing before Setup.
        /// </summary>
        public void Cleanup()
        {
            if (m_queue != null)
            {
                m_queue.Remove(this);
                // Cleared before Reload so ItemCount reports zero rows.
                m_queue = null;
                Reload(null);
            }
            // Outside the if so the timer is stopped even when no queue was set.
            UpdateTimer();
        }

        public void ApplyLanguage()
        {
            var stringManager = StringManager.Instance;
            m_requestHeader.Text = stringManager.Get(StringID.storageRequestQueueRequestTitle, null);
            m_statusHeader.Text = stringManager.Get(StringID.storageRequestQueueStatusTitle, null);
            m_progressHeader.Text = stringManager.Get(StringID.storageRequestQueueProgressTitle, null);
            // Repaints so the status column picks up the new language, since StateText reads the
            // strings at draw time.
            Invalidate();
        }

        /// <summary>
        /// The sender is not compared with m_queue; any queue this view is registered with triggers
        /// a reload.
        /// </summary>
        public void StorageRequestQueueModified(StorageRequestQueue sender)
        {
            // Passes the current selection along with the reload, where Setup and Cleanup pass
            // null.
            Reload(SelectedItems);
            // A change can start or end processing, so the timer is rechecked each time.
            UpdateTimer();
        }

        protected override bool HasHeader()
        {
            return true;
        }

        protected override int ItemCount()
        {
            return m_queue?.Count ?? 0;
        }

        protected override int ItemIndex(StorageRequest item)
        {
            // Linear search over a copy of the queue; -1 when no queue is shown or the request is
            // not in it.
            return m_queue?.ToList().IndexOf(item) ?? -1;
        }

        protected override StorageRequest Item(int index)
        {
            return m_queue[index];
        }

        /// <summary>
        /// Details only: the description, the state and, while processing or once completed, the
        /// progress in percent.
        /// </summary>
        protected override void DrawItem(DrawContext dc, StorageRequest item)
        {
            // The base draws first, and the column texts are drawn over it.
            base.DrawItem(dc, item);
            // Padding in pixels on each side of a cell, scaled by the current DPI.
            var space = (int)(Constants.DRAW_ITEM_SPACE * CurrentDpiScale().Width);
            // Looked up once per row and used for both the status and the progress column.
            var state = m_queue.State(item);
            var x = 0;
            foreach (ColumnHeader column in Columns)
            {
                // With a space of 4, the second column of width 150 starting at x 600 gets a cell
                // starting at 604 and 142 wide.
                var rect = new Rectangle(x + space, 0, column.Width - space * 2, dc.Size.Height);
                // Content follows the header objects, not the column positions.
                if (column == m_requestHeader)
                {
                    dc.DrawPath(item.DisplayName, rect, DrawContext.Alignment.Left, Font);
                }
                else if (column == m_statusHeader)
                {
                    dc.Draw(StateText(state), rect, DrawContext.Alignment.Left, Font);
                }
                else if (column == m_progressHeader)
                {
                    // Progress runs from 0 to 100.
                    if (state == StorageRequestState.Processing)
                    {
                        // The "0" format rounds away any fraction, so a progress of 42.6 would
                        // show as 43%.
                        dc.Draw(string.Format("{0:0}%", item.Progress), rect, DrawContext.Alignment.Right, Font);
                    }
                    else if (state == StorageRequestState.Completed)
                    {
                        // Fixed text rather than a value read from the request; in any other state
                        // the cell stays empty.
                        dc.Draw("100%", rect, DrawContext.Alignment.Right, Font);
                    }
                }
                // Cells are laid out left to right in collection order, each starting where the
                // previous one ended.
                x += column.Width;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The timer is not in a components container, so it is disposed here.
                m_timer.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Maps each listed state to its localized text; any other value, null included, gives an
        /// empty string.
        /// </summary>
        private static string StateText(StorageRequestState? state)
        {
            var stringManager = StringManager.Instance;
            switch (state)
            {
                case StorageRequestState.Waiting:
                    return stringManager.Get(StringID.storageRequestWaitnigState, null);
                case StorageRequestState.Processing:
                    return stringManager.Get(StringID.storageRequestProcessingState, null);
                case StorageRequestState.Completed:
                    return stringManager.Get(StringID.storageRequestCompletedState, null);
                case StorageRequestState.Failed:
                    return stringManager.Get(StringID.storageRequestFailedState, null);
                case StorageRequestState.Canceled:
                    return stringManager.Get(StringID.storageRequestCanceledState, null);
            }
            return "";
        }

        /// <summary>
        /// The timer runs only while the shown queue has a processing request.
        /// </summary>
        private void UpdateTimer()
        {
            // Scans every request in the queue; with no queue or no processing request, the timer
            // stops.
            m_timer.Enabled = m_queue != null && m_queue.Any(item => m_queue.State(item) == StorageRequestState.Processing);
        }
    }
}
