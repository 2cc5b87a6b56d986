using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace fennerix
{
    /// <summary>
    /// Virtual-mode ListView drawn by its subclass: the subclass gives the item count, the item at
    /// an index and the index of an item, and draws each item on a DrawContext whose origin is the
    /// item's top left. With fillColumn, the view is a Details list of one column as wide as the
    /// view.
    /// </summary>
    internal class OwnerDrawListView<T> : ListView
    {
        /// <summary>
        /// Light fill behind selected items, so the WindowText drawing stays readable.
        /// </summary>
        private static readonly Brush SelectedBrush = new SolidBrush(Color.FromArgb(204, 232, 255));

        private readonly bool m_fillColumn;
        private SizeF m_dpiScale;
        private bool m_tile;

        public OwnerDrawListView(bool fillColumn)
        {
            m_fillColumn = fillColumn;
            m_dpiScale = ControlExtensions.GetCurrentScale(this);
            VirtualMode = true;
            OwnerDraw = true;
            FullRowSelect = true;
            DoubleBuffered = true;
            HeaderStyle = HasHeader() ? ColumnHeaderStyle.Clickable : ColumnHeaderStyle.None;
            if (fillColumn)
            {
                View = View.Details;
                Columns.Add("");
            }
            UpdateItemSize();
            // Mono's ListView starts a box selection, not an item drag, when a Details row is
            // pressed in the first column beside the item's text (a blank never drawn here), so
            // once its item control has taken a press on an item, the box selection is called off.
            var itemControl = typeof(ListView).GetField("item_control", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(this) as Control;
            var boxSelectMode = itemControl?.GetType().GetField("box_select_mode", BindingFlags.Instance | BindingFlags.NonPublic);
            if (boxSelectMode != null)
            {
                itemControl.MouseDown += (sender, e) =>
                {
                    if (GetItemAt(e.X, e.Y) != null)
                    {
                        boxSelectMode.SetValue(itemControl, Enum.ToObject(boxSelectMode.FieldType, 0));
                    }
                };
            }
        }

        /// <summary>
        /// Reads the item count again and selects the given items that are still there.
        /// </summary>
        public virtual void Reload(List<T> restoreSelectedItems = null)
        {
            BeginUpdate();
            if (SelectedIndices.Count != 0)
            {
                SelectedIndices.Clear();
            }
            VirtualListSize = ItemCount();
            if (restoreSelectedItems != null)
            {
                SetSelection(restoreSelectedItems.Select(ItemIndex).Where(i => i != -1).ToList());
            }
            EndUpdate();
            Invalidate();
        }

        /// <summary>
        /// A virtual ListView has no Tile view: Tile shows LargeIcon items of twice the size.
        /// </summary>
        public new View View
        {
            get { return m_tile ? View.Tile : base.View; }
            set
            {
                m_tile = value == View.Tile;
                base.View = m_tile ? View.LargeIcon : value;
                UpdateItemSize();
            }
        }

        /// <summary>
        /// Mono clears a virtual list's selection one item at a time, raising SelectedIndexChanged
        /// while Reload still holds indices past a shrunk item count: those are left out.
        /// </summary>
        public new List<T> SelectedItems
        {
            get { return SelectedIndices.Cast<int>().Where(i => i < ItemCount()).Select(Item).ToList(); }
        }

        public void SelectAll()
        {
            SetSelection(Enumerable.Range(0, VirtualListSize).ToList());
        }

        public void ClearSelection()
        {
            SelectedIndices.Clear();
        }

        public void SetSelection(List<int> indices)
        {
            SelectedIndices.Clear();
            foreach (var index in indices)
            {
                SelectedIndices.Add(index);
            }
        }

        /// <summary>
        /// The item at point, or default(T) (null) over empty space.
        /// </summary>
        public new T HitTest(Point point)
        {
            var item = GetItemAt(point.X, point.Y);
            return item != null ? Item(item.Index) : default(T);
        }

        public SizeF CurrentDpiScale()
        {
            return m_dpiScale;
        }

        public virtual void ProcessUpdateDpi(SizeF oldDpi, SizeF newDpi)
        {
            m_dpiScale = new SizeF(newDpi.Width / Constants.DEFAULT_DPI, newDpi.Height / Constants.DEFAULT_DPI);
            UpdateItemSize();
            Invalidate();
        }

        protected virtual bool HasHeader()
        {
            return false;
        }

        protected virtual int ItemCount()
        {
            return 0;
        }

        protected virtual int ItemIndex(T item)
        {
            return -1;
        }

        protected virtual T Item(int index)
        {
            return default(T);
        }

        /// <summary>
        /// dc covers the item's bounds; the background is already drawn.
        /// </summary>
        protected new virtual void DrawItem(DrawContext dc, T item)
        {
        }

        /// <summary>
        /// Item size in the LargeIcon view.
        /// </summary>
        protected virtual Size LargeIconViewSize()
        {
            return new Size((int)(96 * m_dpiScale.Width), (int)(96 * m_dpiScale.Height));
        }

        /// <summary>
        /// Row height in the Details, SmallIcon and List views: a 16-pixel icon with spacing.
        /// </summary>
        protected virtual int SmallIconViewRowHeight()
        {
            return (int)((16 + Constants.DRAW_ITEM_SPACE * 2) * m_dpiScale.Height);
        }

        protected virtual void OnItemDoubleClick(T item)
        {
        }

        /// <summary>
        /// Item sizes come from the image lists' image sizes (at most 256 pixels): the small one
        /// gives the row height and a width for the name in the SmallIcon and List views.
        /// </summary>
        private void UpdateItemSize()
        {
            SmallImageList = new ImageList { ImageSize = new Size(Math.Min(256, (int)(160 * m_dpiScale.Width)), Math.Min(256, SmallIconViewRowHeight())) };
            var size = LargeIconViewSize();
            if (m_tile)
            {
                size = new Size(size.Width * 2, size.Height * 2);
            }
            LargeImageList = new ImageList { ImageSize = new Size(Math.Min(256, size.Width), Math.Min(256, size.Height)) };
        }

        /// <summary>
        /// The item text is a space, never drawn: Mono lays out an icon view whose texts all
        /// measure 0 as if each item were as wide as the view, one item per row.
        /// </summary>
        protected override void OnRetrieveVirtualItem(RetrieveVirtualItemEventArgs e)
        {
            e.Item = new ListViewItem(Enumerable.Repeat(" ", Math.Max(1, Columns.Count)).ToArray());
            base.OnRetrieveVirtualItem(e);
        }

        protected override void OnDrawItem(DrawListViewItemEventArgs e)
        {
            e.Graphics.FillRectangle(e.Item.Selected ? SelectedBrush : SystemBrushes.Window, e.Bounds);
            var dc = new DrawContext(this, e.Graphics);
            dc.SetOrigin(e.Bounds.Location);
            dc.SetSize(e.Bounds.Size);
            DrawItem(dc, Item(e.ItemIndex));
            base.OnDrawItem(e);
        }

        protected override void OnDrawColumnHeader(DrawListViewColumnHeaderEventArgs e)
        {
            e.DrawDefault = true;
            base.OnDrawColumnHeader(e);
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            var item = HitTest(e.Location);
            if (item != null)
            {
                OnItemDoubleClick(item);
            }
        }

        protected override void OnClientSizeChanged(EventArgs e)
        {
            base.OnClientSizeChanged(e);
            if (m_fillColumn)
            {
                Columns[0].Width = ClientSize.Width;
            }
        }
    }
}
