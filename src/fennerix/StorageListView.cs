/*
 * Shows the children of one folder as an owner-drawn, sortable list with name, date, size and type
 * columns, and moves items in and out by drag and drop and by the clipboard. Set(StorageItem)
 * registers the view as a listener on the folder. The folder's callbacks then rebuild
 * m_sortedChildren through Reload, and the base class reads that array through ItemCount,
 * ItemIndex and Item. A drag out builds a StorageItemsDataObject and, once DoDragDrop returns,
 * deletes, queues or downloads according to where it landed. Drops and pastes go through
 * ProcessReceivedDataObject, which hands internal paths or local files to the accessor. While a
 * drag hovers, the selection is saved by index and restored when the drag leaves or drops.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace fennerix
{
    /// <summary>
    /// List view of one folder's children. It acts as the view for its accessor and listener, as
    /// the listener of the shown folder, and as the copy-hook accessor given to clipboard data
    /// objects.
    /// </summary>
    internal class StorageListView : OwnerDrawListView<StorageItem>, StorageView, StorageItemListener, StorageItemsDataObjectCopyHookAccessor
    {
        public StorageListView() : base(false)
        {
            base.HideSelection = false;
            base.MultiSelect = true;
            base.AllowDrop = true;
            // The column widths scale with DPI, for example at 1.5 the name column becomes 540.
            var scale = ControlExtensions.GetCurrentScale(this).Width;
            // DrawItem and SortOrder(ColumnHeader) tell the columns apart by comparing against
            // these four header references, not by position.
            this.m_nameHeader = base.Columns.Add("", (int)(360 * scale), HorizontalAlignment.Left);
            this.m_dateHeader = base.Columns.Add("", (int)(150 * scale), HorizontalAlignment.Left);
            this.m_sizeHeader = base.Columns.Add("", (int)(80 * scale), HorizontalAlignment.Right);
            this.m_typeHeader = base.Columns.Add("", (int)(140 * scale), HorizontalAlignment.Left);
            // Sets the column titles and builds the drag cursors. Its Reload finds no folder yet,
            // so the list starts empty.
            this.ApplyLanguage();
        }

        /// <summary>
        /// Can run again when the language changes. It retitles the columns, redraws the rows with
        /// the new texts, and rebuilds the move and copy cursors, whose labels come from the string
        /// table. m_noCursor is the shared system cursor and is never disposed here.
        /// </summary>
        public void ApplyLanguage()
        {
            StringManager sm = StringManager.Instance;
            this.m_nameHeader.Text = sm.Get(StringID.storageViewNameColumnTitle, null);
            this.m_dateHeader.Text = sm.Get(StringID.storageViewDateColumnTitle, null);
            this.m_sizeHeader.Text = sm.Get(StringID.storageViewSizeColumnTitle, null);
            this.m_typeHeader.Text = sm.Get(StringID.storageViewTypeColumnTitle, null);
            this.Reload();
            this.m_noCursor = Cursors.No;
            // The cursors of the previous language are released; the arrow a failed build falls
            // back to is shared and stays.
            foreach (var cursor in new[] { this.m_moveCursor, this.m_copyCursor })
            {
                if (cursor != null && cursor != Cursors.Arrow)
                {
                    cursor.Dispose();
                }
            }
            this.m_moveCursor = CursorUtil.CreateDragAndDropCursor(sm.Get(StringID.menuItemMove, null), true);
            this.m_copyCursor = CursorUtil.CreateDragAndDropCursor(sm.Get(StringID.menuItemCopy, null), false);
        }

        /// <summary>
        /// Many handlers below call m_accessor and m_listener without a null check, so this must
        /// run before the view gets input or folder callbacks.
        /// </summary>
        public void Set(StorageViewAccessor accessor, StorageViewListener listener)
        {
            this.m_accessor = accessor;
            this.m_listener = listener;
        }

        /// <summary>
        /// Stops folder callbacks and drops the accessor and listener. The shown folder and its
        /// sorted children stay in place.
        /// </summary>
        public void Cleanup()
        {
            this.m_storageItem?.Remove(this);
            this.m_accessor = null;
            this.m_listener = null;
        }

        /// <summary>
        /// Moves the listener registration from the previous folder to the new one, so only the
        /// shown folder can trigger reloads. A null storageItem throws at Add.
        /// </summary>
        public void Set(StorageItem storageItem)
        {
            var prev = this.m_storageItem;
            if (prev != null)
            {
                prev.Remove(this);
            }
            this.m_storageItem = storageItem;
            storageItem.Add(this);
            this.Reload(null);
            // Puts the sort arrows back on the header and lets the accessor update its controls.
            this.UpdateControls();
            // Runs after Reload, which keeps whatever was selected before, so the new folder
            // starts with nothing selected.
            this.ClearSelection();
        }

        public void SelectAll()
        {
            base.SelectAll();
        }

        /// <summary>
        /// Makes the given item the only selected row and scrolls it into view. An item that is not
        /// listed leaves the selection as it is.
        /// </summary>
        public void Select(StorageItem storageItem)
        {
            var i = this.ItemIndex(storageItem);
            if (i != -1)
            {
                base.BeginUpdate();
                for (var k = 0; k < this.ItemCount(); ++k)
                {
                    // Every row is set, so any earlier selection is cleared, inside one
                    // BeginUpdate/EndUpdate pair to avoid a redraw per row.
                    base.Items[k].Selected = k == i;
                }
                base.EndUpdate();
                base.EnsureVisible(i);
            }
        }

        /// <summary>
        /// Sets the sort from outside and always starts ascending. Clicking a column header flips
        /// the direction instead.
        /// </summary>
        public void SortOrder(StorageViewSortOrder order)
        {
            this.m_sortOrder = order;
            this.m_isSortAscending = true;
            this.Reload(null);
            this.UpdateControls();
        }

        public List<StorageItem> TargetStorageItems()
        {
            return base.SelectedItems;
        }

        /// <summary>
        /// Closes the folder and lists its children again. A listing still running is not
        /// cancelled, as the folder shares it with the new request; the callback checks that its
        /// request is still the current one, so results for a replaced request are ignored. Errors
        /// other than cancellation are shown through the listener's Alert.
        /// </summary>
        public void Refresh()
        {
            this.m_storageItem.Close();
            var req = this.m_storageItem.EnumChildren();
            req.Execute(delegate (StorageError storageError)
            {
                if (req == this.m_enumChildren)
                {
                    this.m_enumChildren = null;
                    if (storageError == null)
                    {
                        this.Reload(null);
                        return;
                    }
                    if (!storageError.IsCanceled)
                    {
                        this.m_listener.Alert(storageError, null);
                    }
                }
            });
            // Remembers this listing as the current one. A later Refresh replaces it, and the
            // callback above then ignores this one's result.
            this.m_enumChildren = req;
        }

        /// <summary>
        /// No view state is kept, and RestoreState does nothing to match.
        /// </summary>
        public StorageViewState SaveState()
        {
            return null;
        }

        public void RestoreState(StorageViewState state)
        {
        }

        public void CopyToClipboard()
        {
            this.CutOrCopyToClipboard(false);
        }

        public void CutToClipboard()
        {
            this.CutOrCopyToClipboard(true);
        }

        /// <summary>
        /// Pasting passes no move flag, so ProcessReceivedDataObject reads the preferred drop
        /// effect from the clipboard object to tell a cut from a copy. If the clipboard cannot be
        /// opened, nothing happens.
        /// </summary>
        public void PasteFromClipboard()
        {
            System.Runtime.InteropServices.ComTypes.IDataObject dataObject = null;
            if (Win32.OleGetClipboard(out dataObject) == Win32.S_OK)
            {
                this.ProcessReceivedDataObject(dataObject, this.m_storageItem, null);
            }
        }

        public void StorageItemStatusChanged(StorageItem sender)
        {
            // A status change only repaints, since the state is drawn as text in the date column
            // and the order of rows does not change.
            base.Invalidate();
        }

        public void StorageItemChildAppended(StorageItem sender, StorageItem child)
        {
            // Re-sorts with the new child included, then scrolls to it wherever the sort placed
            // it.
            this.Reload(null);
            int index = this.ItemIndex(child);
            if (index != -1)
            {
                base.EnsureVisible(index);
            }
        }

        public void StorageItemChildRemoved(StorageItem sender, StorageItem child, int oldIndex)
        {
            this.Reload(null);
        }

        /// <summary>
        /// A replaced item, such as a renamed one, may sort to another row, so the selection follows
        /// the items, the new one in place of the old.
        /// </summary>
        public void StorageItemChildReplaced(StorageItem sender, StorageItem oldItem, StorageItem newItem)
        {
            var selected = base.SelectedItems.Select(item => item == oldItem ? newItem : item).ToList();
            this.UpdateSortedChildren();
            // Calls the base Reload directly because the override would read the current selection
            // again, which still holds oldItem.
            base.Reload(selected);
        }

        public void StorageItemChildClosed(StorageItem sender, StorageItem[] children)
        {
            this.Reload(null);
        }

        public void Download(List<StorageItem> storageItems, string folderPath, bool moves)
        {
            // The local folder path is turned into a storage path before the accessor downloads
            // into it.
            this.m_accessor.Download(storageItems, LocalFileStorageItem.ToStoragePath(folderPath), moves);
        }

        /// <summary>
        /// The selection kept is always the current one, read before the children are re-sorted,
        /// whatever argument is passed in.
        /// </summary>
        public override void Reload(List<StorageItem> restoreSelectedItems = null)
        {
            var selectedItems = base.SelectedItems;
            this.UpdateSortedChildren();
            base.Reload(selectedItems);
        }

        protected override bool HasHeader()
        {
            return true;
        }

        /// <summary>
        /// Before any folder is set, the list has zero rows.
        /// </summary>
        protected override int ItemCount()
        {
            if (this.m_sortedChildren != null)
            {
                return this.m_sortedChildren.Length;
            }
            return 0;
        }

        /// <summary>
        /// Linear search by reference over the sorted rows. It returns -1 when the item is absent
        /// or no folder is set.
        /// </summary>
        protected override int ItemIndex(StorageItem item)
        {
            var children = this.m_sortedChildren;
            if (children == null)
            {
                return -1;
            }
            for (var k = 0; k < children.Length; ++k)
            {
                if (item == children[k])
                {
                    return k;
                }
            }
            return -1;
        }

        /// <summary>
        /// index must be below ItemCount. There is no bounds or null check here.
        /// </summary>
        protected override StorageItem Item(int index)
        {
            return this.m_sortedChildren[index];
        }

        /// <summary>
        /// Picks the layout from the View mode. Tile and LargeIcon stack the icon above the name,
        /// SmallIcon and List put a small icon beside the name, and Details draws one cell per
        /// column. Any other mode draws only what the base draws.
        /// </summary>
        protected override void DrawItem(DrawContext dc, StorageItem item)
        {
            base.DrawItem(dc, item);
            // Padding on each side of a Details cell, scaled by DPI. With a scaled space of 6, a
            // 150-wide column starting at x 360 gets a text rectangle at x 366 that is 138 wide.
            var space = (int)(Constants.DRAW_ITEM_SPACE * this.CurrentDpiScale().Width);
            var name = item.DisplayName;
            var view = base.View;
            if (view == View.Tile || view == View.LargeIcon)
            {
                this.DrawVertIconAndName(dc, new Rectangle(0, 0, dc.Size.Width, dc.Size.Height), item);
                return;
            }
            if (view == View.SmallIcon || view == View.List)
            {
                this.DrawIconAndName(dc, new Rectangle(0, 0, dc.Size.Width, dc.Size.Height), item);
                return;
            }
            if (view != View.Details)
            {
                return;
            }
            // x is the running left edge of each column, the sum of the widths of the columns
            // before it in the Columns collection.
            int x = 0;
            for (int j = 0; j < base.Columns.Count; ++j)
            {
                ColumnHeader columnHeader = base.Columns[j];
                int width = columnHeader.Width;
                Rectangle rect = new Rectangle(x + space, 0, width - space * 2, dc.Size.Height);
                if (columnHeader == this.m_nameHeader)
                {
                    this.DrawIconAndName(dc, rect, item);
                }
                else
                {
                    string s = null;
                    var alignment = DrawContext.Alignment.Left;
                    if (columnHeader == this.m_dateHeader)
                    {
                        var sm = StringManager.Instance;
                        // The real date shows only in the Normal state. Creating, deleting,
                        // uploading and renaming show a status title instead, and any other state
                        // leaves the cell blank.
                        switch (item.State)
                        {
                            case StorageItemState.Normal:
                                if (item.Date.HasValue)
                                {
                                    s = FileInfo.Text(item.Date.Value);
                                }
                                break;
                            case StorageItemState.Creating:
                                s = sm.Get(StringID.storageViewCreatingTitle, null);
                                break;
                            case StorageItemState.Deleting:
                                s = sm.Get(StringID.storageViewDeletingTitle, null);
                                break;
                            case StorageItemState.Uploading:
                                s = sm.Get(StringID.storageViewUploadingTitle, null);
                                break;
                            case StorageItemState.Renaming:
                                s = sm.Get(StringID.storageViewRenamingTitle, null);
                                break;
                        }
                    } else if (columnHeader == m_sizeHeader)
                    {
                        // Items with no size, such as folders without one, leave the cell empty.
                        // Only a real size is right-aligned.
                        if (item.Size != null)
                        {
                            s = FileInfo.Text(item.Size.Value);
                            alignment = DrawContext.Alignment.Right;
                        }
                    } else if (columnHeader == m_typeHeader)
                    {
                        // Folders get their own type text. Files get a type text derived from the
                        // display name.
                        s = item.IsFolder ? FileInfo.FolderTypeText(item) : FileInfo.TypeText(name);
                    }
                    if (s != null)
                    {
                        dc.Draw(s, rect, alignment, Font);
                    }
                }
                x += width;
            }
        }

        /// <summary>
        /// Draws a 16-pixel icon, scaled by DPI and centred vertically, with the name in the width
        /// left beside it. For a 30-pixel row at scale 1.5 the icon is 24 high and starts 3 pixels
        /// down, and the name starts 24 pixels further right.
        /// </summary>
        private void DrawIconAndName(DrawContext dc, Rectangle rect, StorageItem item)
        {
            var size = IconSize.Small;
            var scale = CurrentDpiScale();
            var name = item.DisplayName;
            ImageSet image = ((!item.IsFolder) ? FileInfo.IconImage(name, size) : FileInfo.FolderIconImage(size));
            Rectangle iconRect = rect;
            int w = (int)(16F * scale.Width);
            int h = (int)(16F * scale.Height);
            iconRect.Y += (iconRect.Height - h) / 2;
            iconRect.Width = w;
            iconRect.Height = h;
            dc.Draw(image, iconRect, scale);
            rect.X += iconRect.Width;
            rect.Width -= iconRect.Width;
            dc.DrawPath(name, rect, DrawContext.Alignment.Left, Font);
        }

        /// <summary>
        /// Lays out a strip one small-icon row high at the bottom for the name, and above it the
        /// largest square icon that fits, centred in the remaining area.
        /// </summary>
        private void DrawVertIconAndName(DrawContext dc, Rectangle rect, StorageItem item)
        {
            var nameHeight = base.SmallIconViewRowHeight();
            var nameRect = rect;
            nameRect.Y = nameRect.Y + nameRect.Height - nameHeight;
            nameRect.Height = nameHeight;
            var size = IconSize.Middle;
            // Only Tile and LargeIcon reach this method, and both choose ExtraLarge. The other
            // cases only apply if other views call it.
            switch (View)
            {
                case View.Tile:
                    size = IconSize.ExtraLarge;
                    break;
                case View.LargeIcon:
                    size = IconSize.ExtraLarge;
                    break;
                case View.SmallIcon:
                    size = IconSize.Small;
                    break;
                case View.List:
                    size = IconSize.Middle;
                    break;
                case View.Details:
                    size = IconSize.Small;
                    break;
            }
            var name = item.DisplayName;
            ImageSet image = ((!item.IsFolder) ? FileInfo.IconImage(name, size) : FileInfo.FolderIconImage(size));
            var iconSide = Math.Min(rect.Width, rect.Height - nameHeight);
            var iconRect = new Rectangle(rect.X + (rect.Width - iconSide) / 2, rect.Y + (rect.Height - nameHeight - iconSide) / 2, iconSide, iconSide);
            // Limits an ExtraLarge icon to one and a half times the image width so it does not
            // blow up in large tiles. With a 48-wide image the cap is 72, so a 100-pixel square
            // shrinks to 72 and moves in 14 pixels on each side.
            var maxIconSide = (int)(image.Size.Width * 1.5);
            if (size == IconSize.ExtraLarge && maxIconSide < iconRect.Width)
            {
                iconRect.X = iconRect.X + (iconRect.Width - maxIconSide) / 2;
                iconRect.Y = iconRect.Y + (iconRect.Height - maxIconSide) / 2;
                iconRect.Width = maxIconSide;
                iconRect.Height = maxIconSide;
            }
            dc.Draw(image, iconRect, CurrentDpiScale());
            dc.DrawPath(name, nameRect, DrawContext.Alignment.Center, Font);
        }

        protected override void OnItemDoubleClick(StorageItem item)
        {
            // Opening an item is left to the listener, which can navigate into a folder or act on
            // a file.
            this.m_listener.Activate(this, item);
        }

        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            base.OnSelectedIndexChanged(e);
            this.m_listener.SelectionChanged(this);
        }

        /// <summary>
        /// Clicking the column already in use flips the direction. Clicking another column switches
        /// to it and keeps the current direction, unlike SortOrder(order), which resets it to
        /// ascending.
        /// </summary>
        protected override void OnColumnClick(ColumnClickEventArgs e)
        {
            var column = base.Columns[e.Column];
            var sortOrder = this.SortOrder(column);
            if (this.m_sortOrder == sortOrder)
            {
                this.m_isSortAscending = !this.m_isSortAscending;
            }
            else
            {
                this.m_sortOrder = sortOrder;
            }
            this.Reload(null);
            this.UpdateControls();
            base.OnColumnClick(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (e.Button == MouseButtons.Right)
            {
                // The accessor builds the context menu for this view. It opens at the pointer
                // after a right-button release.
                this.m_accessor.ContextMenu(this).Show(this, e.Location);
            }
        }

        /// <summary>
        /// Starts a drag of the selected items and acts once DoDragDrop returns with the final
        /// effect. A drop on the recycle bin asks before deleting. A cancelled drag does nothing.
        /// An external drop without the copy hook is queued with the move flag. An external drop
        /// with the copy hook waits for the folder the shell dropped into and downloads there.
        /// Drops inside the program were already handled by the target's OnDragDrop.
        /// </summary>
        protected override void OnItemDrag(ItemDragEventArgs e)
        {
            base.OnItemDrag(e);
            // The clipboard object is static and shared by every list, so starting a drag disposes
            // any pending cut or copy object.
            var previous = m_clipboardDataObject;
            if (previous != null)
            {
                previous.Dispose();
            }
            m_clipboardDataObject = null;
            var selectedItems = this.SelectedItems;
            var dataObject = new StorageItemsDataObject(selectedItems, false, false, null);
            try
            {
                this.m_dragging = true;
                this.m_draggingDataObject = dataObject;
                // No hover effect is recorded yet. OnGiveFeedback reads a null effect as the
                // pointer being outside this list.
                this.m_draggingOverEffect = new DragDropEffects?();
                // Mono's drag within the program hands a Windows Forms data object to the drop
                // target as it is, but a COM one only under its type name: off Windows a reader goes.
                var effect = DoDragDrop(Environment.OSVersion.Platform == PlatformID.Win32NT ? (object)dataObject : new ComDataObjectReader(dataObject), DragDropEffects.Copy | DragDropEffects.Move);
                if (dataObject.IsRecycleBin)
                {
                    this.m_accessor.ConfirmRemove(selectedItems, delegate (bool confirmResult)
                    {
                        if (confirmResult)
                        {
                            // Deletion happens only after the user confirms, and it acts on the
                            // items that were selected when the drag began.
                            this.m_accessor.Delete(selectedItems);
                        }
                    });
                }
                else if (effect == DragDropEffects.None)
                {
                    dataObject.Dispose();
                }
                else if (!dataObject.UsesCopyHook && dataObject.IsExternal)
                {
                    dataObject.Dispose();
                    // The move flag comes from the effect the drop target reported before the
                    // object is queued.
                    dataObject.Moves = (effect == DragDropEffects.Move);
                    this.m_accessor.AddRequestQueue(dataObject);
                }
                else if (dataObject.UsesCopyHook && dataObject.IsExternal)
                {
                    // The keys are read right after the drop, before the background wait, since
                    // they may be released while waiting for the drop path.
                    bool moves = CurrentDraggingEffectForCopyHook() == DragDropEffects.Move;
                    Task.Run(delegate
                    {
                        // Waits off the UI thread. The download runs on the main queue only if the
                        // wait succeeds and a drop folder was recorded.
                        if (dataObject.Wait() && dataObject.DropPath != null)
                        {
                            DispatchQueue.Main.Async(delegate
                            {
                                this.m_accessor.Download(selectedItems, LocalFileStorageItem.ToStoragePath(dataObject.DropPath), moves);
                            });
                        }
                    });
                }
                else
                {
                    dataObject.Dispose();
                }
            }
            catch (Exception)
            {
                // Any failure disposes the data object and then rethrows, so the exception still
                // reaches the caller.
                dataObject.Dispose();
                throw;
            }
            finally
            {
                // Clears the drag state in every case, so later feedback and drag-over events do
                // not treat a new drag as this one.
                this.m_dragging = false;
                this.m_draggingDataObject = null;
                this.m_draggingOverEffect = new DragDropEffects?();
            }

        }

        /// <summary>
        /// Uses this view's labelled cursors instead of the system drag cursors. Move wins when
        /// both bits are set, and no effect shows the no-entry cursor.
        /// </summary>
        protected override void OnGiveFeedback(GiveFeedbackEventArgs gfbevent)
        {
            base.OnGiveFeedback(gfbevent);
            gfbevent.UseDefaultCursors = false;
            var effect = gfbevent.Effect;
            // While dragging a copy-hook object outside this list, the cursor follows the modifier
            // keys, so it matches what the copy hook download will do.
            if (this.m_draggingDataObject != null && this.m_draggingDataObject.UsesCopyHook && effect != DragDropEffects.None && !this.m_draggingOverEffect.HasValue)
            {
                effect = CurrentDraggingEffectForCopyHook();
            }
            var cursor = this.m_noCursor;
            if ((effect & DragDropEffects.Move) != DragDropEffects.None)
            {
                cursor = this.m_moveCursor;
            }
            else if ((effect & DragDropEffects.Copy) != DragDropEffects.None)
            {
                cursor = this.m_copyCursor;
            }
            Cursor.Current = cursor;
        }

        protected override void OnDragEnter(DragEventArgs drgevent)
        {
            base.OnDragEnter(drgevent);
            // The selection is saved before the drag-over highlighting changes it, and OnDragLeave
            // or OnDragDrop puts it back.
            this.SaveSelection();
            this.ProcessDragOver(drgevent);
        }

        protected override void OnDragOver(DragEventArgs drgevent)
        {
            base.OnDragOver(drgevent);
            this.ProcessDragOver(drgevent);
        }

        protected override void OnDragLeave(EventArgs e)
        {
            base.OnDragLeave(e);
            this.RestoreSelection();
            this.m_draggingOverEffect = new DragDropEffects?();
        }

        protected override void OnDragDrop(DragEventArgs drgevent)
        {
            base.OnDragDrop(drgevent);
            // The selection is restored first, so a drop leaves the user's own selection in place.
            this.RestoreSelection();
            var storageItem = this.DropTarget(base.PointToClient(new Point(drgevent.X, drgevent.Y)));
            if (storageItem != null)
            {
                // Off Windows the data is the reader OnItemDrag gave DoDragDrop.
                var rawData = drgevent.Data is ComDataObjectReader reader ? reader.ComDataObject : (System.Runtime.InteropServices.ComTypes.IDataObject)drgevent.Data;
                // The move flag comes from the effect agreed during the drag, so the preferred
                // drop effect in the data is not read.
                this.ProcessReceivedDataObject(rawData, storageItem, (drgevent.Effect & DragDropEffects.Move) != 0);
            }
        }

        /// <summary>
        /// Reads the live Shift (virtual key 16) and Control (17) states; a negative result means
        /// the key is down. No keys gives Copy, Shift alone gives Move, Control alone gives Copy,
        /// and both together give None.
        /// </summary>
        private DragDropEffects CurrentDraggingEffectForCopyHook()
        {
            bool shift = Win32.GetKeyState(16) < 0;
            bool control = Win32.GetKeyState(17) < 0;
            if (!shift && !control)
            {
                return DragDropEffects.Copy;
            }
            if (shift && control)
            {
                return DragDropEffects.None;
            }
            if (!control)
            {
                return DragDropEffects.Move;
            }
            return DragDropEffects.Copy;
        }

        private void ProcessDragOver(DragEventArgs drgevent)
        {
            // In the drag key state, bit 8 is Control and bit 4 is Shift. Mono's drag events carry
            // no key state, so off Windows it comes from the modifier keys.
            var keyState = Environment.OSVersion.Platform == PlatformID.Win32NT ? drgevent.KeyState
                : ((ModifierKeys & Keys.Control) != 0 ? 8 : 0) | ((ModifierKeys & Keys.Shift) != 0 ? 4 : 0);
            bool control = (keyState & 8) != 0;
            bool shift = (keyState & 4) != 0;
            if (control && shift)
            {
                // With both keys down, the drop is refused. The method returns before the effect
                // or the hover selection is touched.
                this.m_draggingOverEffect = new DragDropEffects?(DragDropEffects.None);
                return;
            }
            var storageItem = this.DropTarget(base.PointToClient(new Point(drgevent.X, drgevent.Y)));
            int toIndex = (storageItem == null) ? -1 : this.ItemIndex(storageItem);
            System.Windows.Forms.IDataObject data = drgevent.Data;
            if (data.GetDataPresent(Constants.CF_DND_INTERNAL_STORAGE_PATH_STR))
            {
                // The target's own rule comes first. A held key can only change an allowed effect:
                // Control forces Copy and Shift forces Move.
                var effect = this.ProcessDragOverInternalPath(data, storageItem);
                if (effect != DragDropEffects.None && (shift || control))
                {
                    effect = (control ? DragDropEffects.Copy : DragDropEffects.Move);
                }
                drgevent.Effect = effect;
            }
            else if (storageItem != null && data.GetDataPresent(DataFormats.FileDrop))
            {
                // Files from outside need a target folder. Shift moves them, otherwise they are
                // copied.
                if (shift)
                {
                    drgevent.Effect = DragDropEffects.Move;
                }
                else
                {
                    drgevent.Effect = DragDropEffects.Copy;
                }
            }
            else
            {
                // Anything else cannot be dropped here, including files over the root, where
                // DropTarget gives null.
                drgevent.Effect = DragDropEffects.None;
            }
            // While a drag hovers, the selection shows the saved selection plus the item under the
            // pointer. toIndex is -1 when there is no target, so only the saved indices stay
            // selected. It is set only when it changes: under Mono's drag, each EndUpdate lays the
            // list out again and brings another drag-over at once, without end.
            if (this.m_saveSelectedIndices != null && Enumerable.Range(0, this.ItemCount()).Any(i => Items[i].Selected != (i == toIndex || this.m_saveSelectedIndices.Contains(i))))
            {
                base.BeginUpdate();
                for (int i = 0; i < this.ItemCount(); i++)
                {
                    base.Items[i].Selected = (i == toIndex || this.m_saveSelectedIndices.Contains(i));
                }
                base.EndUpdate();
                // During a drag that started in this same list, the view is repainted at once so
                // the highlight follows the pointer.
                if (this.m_dragging)
                {
                    base.Refresh();
                }
            }
            // Records the effect as the pointer's current state over this list, which
            // OnGiveFeedback uses to keep its own cursor choice.
            this.m_draggingOverEffect = new DragDropEffects?(drgevent.Effect);
        }

        /// <summary>
        /// Judges a drop of internal paths on targetItem. Paths from another root are copied. Paths
        /// from the same root are moved, unless one of them is the target itself, the target is
        /// that path's parent folder, or the path is a folder ('/' at the end) that is an ancestor
        /// of the target. Only the first path's root name is compared, and it stands for all of
        /// them.
        /// </summary>
        private DragDropEffects ProcessDragOverInternalPath(System.Windows.Forms.IDataObject data, StorageItem targetItem)
        {
            if (targetItem == null)
            {
                return DragDropEffects.None;
            }
            var root = targetItem;
            while (root.Parent != null)
            {
                root = root.Parent;
            }
            var paths = this.DataObjectToInternalPaths(data);
            if (paths == null)
            {
                return DragDropEffects.None;
            }
            var rootName = InternalStoragePath.RootNameFrom(paths.First<string>());
            if (root.Name == rootName)
            {
                var targetPath = InternalStoragePath.Build(targetItem);
                var refused = false;
                foreach (var path in paths)
                {
                    if (targetPath == path)
                    {
                        refused = true;
                        break;
                    }
                    // Dropping an item into the folder it already sits in is refused.
                    var folder = Path.Parent(path) + "/";
                    if (targetPath == folder)
                    {
                        refused = true;
                        break;
                    }
                    if (path.Last() == '/' && this.IsParent(path, targetItem))
                    {
                        refused = true;
                        break;
                    }
                }
                if (refused)
                {
                    return DragDropEffects.None;
                }
                return DragDropEffects.Move;
            }
            else
            {
                return DragDropEffects.Copy;
            }
        }

        private void ProcessReceivedDataObject(System.Runtime.InteropServices.ComTypes.IDataObject rawData, StorageItem item, bool? moves)
        {
            // Mono's DataObject(object) does not read the formats of a COM data object, so off
            // Windows a reader does what it does on Windows.
            System.Windows.Forms.IDataObject dataObject = Environment.OSVersion.Platform == PlatformID.Win32NT
                ? new System.Windows.Forms.DataObject(rawData)
                : (System.Windows.Forms.IDataObject)new ComDataObjectReader(rawData);
            if (moves == null)
            {
                moves = false;
                MemoryStream memoryStream;
                if ((memoryStream = (dataObject.GetData(ClipboardUtil.CFSTR_PREFERREDDROPEFFECT) as MemoryStream)) != null)
                {
                    byte[] bytes = new byte[4];
                    // The preferred drop effect is a 4-byte integer. The shell value 2 means move,
                    // and a shorter stream leaves moves false.
                    if (memoryStream.Read(bytes, 0, bytes.Count<byte>()) == bytes.Count<byte>())
                    {
                        moves = (BitConverter.ToInt32(bytes, 0) == 2);
                    }
                }
            }
            if (dataObject.GetDataPresent(Constants.CF_DND_INTERNAL_STORAGE_PATH_STR))
            {
                // Writes an empty HGLOBAL under the internal-path format back into the source
                // object. The release flag hands ownership of that memory to the object.
                var tymed = TYMED.TYMED_HGLOBAL;
                var stgmedium = new STGMEDIUM
                {
                    tymed = tymed,
                    unionmember = Marshal.AllocHGlobal(0)
                };
                var formatEtc = FormatEtcUtil.Build(StorageItemsDataObject.CF_DND_INTERNAL_STORAGE_PATH, tymed, -1, DVASPECT.DVASPECT_CONTENT);
                rawData.SetData(ref formatEtc, ref stgmedium, true);
                var effect = this.ProcessDragOverInternalPath(dataObject, item);
                // A refused drop, with effect None, ends here with nothing copied or moved.
                if (effect == DragDropEffects.Move || effect == DragDropEffects.Copy)
                {
                    var paths = this.DataObjectToInternalPaths(dataObject);
                    this.m_accessor.CopyOrMove(paths.ToArray(), item, moves.Value);
                    return;
                }
            }
            else if (dataObject.GetDataPresent(DataFormats.FileDrop))
            {
                // Local file paths are turned into storage paths, then moved or copied into item
                // as one request.
                var localPaths = (string[])dataObject.GetData(DataFormats.FileDrop, false);
                localPaths = LocalFileStorageItem.ToStoragePath(localPaths);
                if (moves.Value)
                {
                    this.m_accessor.Move(localPaths, item);
                    return;
                }
                this.m_accessor.Copy(localPaths, item);
            }
        }

        /// <summary>
        /// Direction used for the current sort. It starts ascending.
        /// </summary>
        private bool m_isSortAscending = true;

        /// <summary>
        /// Puts the selection on the system clipboard as a cut or a copy. With nothing selected,
        /// the clipboard is left alone. The object stays in the static field, so only one clipboard
        /// object lives across all lists, and starting a drag also disposes it.
        /// </summary>
        private void CutOrCopyToClipboard(bool isCut)
        {
            var selectedItems = this.SelectedItems;
            if (selectedItems.Count == 0)
            {
                return;
            }
            var previous = m_clipboardDataObject;
            if (previous != null)
            {
                previous.Dispose();
            }
            m_clipboardDataObject = null;
            var storageItemsDataObject = new StorageItemsDataObject(selectedItems, true, isCut, this);
            Win32.OleSetClipboard(storageItemsDataObject);
            m_clipboardDataObject = storageItemsDataObject;
        }

        /// <summary>
        /// True when itemInternalPath matches a proper ancestor of folder. The check starts at the
        /// parent, so folder itself never matches.
        /// </summary>
        private bool IsParent(string itemInternalPath, StorageItem folder)
        {
            folder = folder.Parent;
            while (folder != null)
            {
                var folderInternalPath = InternalStoragePath.Build(folder);
                if (folderInternalPath == itemInternalPath)
                {
                    return true;
                }
                folder = folder.Parent;
            }
            return false;
        }

        /// <summary>
        /// Reads the whole internal-path stream in 64 KiB chunks, then splits it at zero bytes and
        /// decodes each piece as UTF-8. "a\0b\0" gives a and b, and "a\0\0b" gives a, an empty path
        /// and b. A missing final terminator still yields the last path. A stream with nothing in
        /// it gives an empty list, while data that is not a stream, or any exception, gives null.
        /// </summary>
        private List<string> DataObjectToInternalPaths(System.Windows.Forms.IDataObject data)
        {
            object formatData = data.GetData(Constants.CF_DND_INTERNAL_STORAGE_PATH_STR);
            try
            {
                var memoryStream = formatData as MemoryStream;
                if (memoryStream == null)
                {
                    return null;
                }
                var bytes = new List<byte>();
                byte[] buffer = new byte[65536];
                for (; ; )
                {
                    int read = memoryStream.Read(buffer, 0, buffer.Length);
                    if (read == 0)
                    {
                        break;
                    }
                    bytes.AddRange(buffer.Take(read));
                }
                var paths = new List<string>();
                while (0 < bytes.Count)
                {
                    var pathBytes = bytes.TakeWhile(delegate (byte c)
                    {
                        return c != 0;
                    }).ToArray<byte>();
                    var path = Encoding.UTF8.GetString(pathBytes);
                    bytes = bytes.Skip(Math.Min(bytes.Count, pathBytes.Length + 1)).ToList<byte>();
                    paths.Add(path);
                }
                return paths;
            }
            catch (Exception)
            {
            }
            return null;
        }

        private void SaveSelection()
        {
            // Saves row positions, not items, and ProcessDragOver adds the hovered row to them.
            this.m_saveSelectedIndices = new List<int>();
            foreach (int item in this.SelectedIndices)
            {
                this.m_saveSelectedIndices.Add(item);
            }
        }

        private void RestoreSelection()
        {
            base.BeginUpdate();
            if (this.m_saveSelectedIndices != null)
            {
                base.SetSelection(this.m_saveSelectedIndices);
            }
            // Clearing the saved indices stops ProcessDragOver from changing the selection until
            // the next drag enters.
            this.m_saveSelectedIndices = null;
            base.EndUpdate();
        }

        /// <summary>
        /// The folder under the pointer is the target. Files and empty space fall back to the
        /// folder being shown. A target with no parent, the root, gives null, so nothing can be
        /// dropped onto a root.
        /// </summary>
        private StorageItem DropTarget(Point point)
        {
            var storageItem = base.HitTest(point);
            if (storageItem == null || !storageItem.IsFolder)
            {
                storageItem = this.m_storageItem;
            }
            if (storageItem.Parent == null)
            {
                return null;
            }
            return storageItem;
        }

        /// <summary>
        /// Sorts the given array in place and returns it. With no sort order, the folder's own
        /// order stays.
        /// </summary>
        private StorageItem[] Sorted(StorageItem[] items)
        {
            if (items != null && this.m_sortOrder != StorageViewSortOrder.None)
            {
                Array.Sort(items, new StorageListView.StorageItemCompare(this.m_sortOrder, this.m_isSortAscending));
            }
            return items;
        }

        private void UpdateSortedChildren()
        {
            if (this.m_storageItem != null)
            {
                // The sort runs on every reload, with the sort order and direction current at that
                // moment.
                this.m_sortedChildren = this.Sorted(this.m_storageItem.Children);
                return;
            }
            this.m_sortedChildren = null;
        }

        /// <summary>
        /// Shows the sort arrow on the header of the sorted column and clears both arrows on every
        /// other column, then lets the accessor update its controls. Only the format field is read
        /// and written, and a column whose header item cannot be read is skipped.
        /// </summary>
        private void UpdateControls()
        {
            var hwndHeader = Win32.SendMessage(base.Handle, (uint)Win32.LVM_GETHEADER, IntPtr.Zero, IntPtr.Zero);
            for (var i = 0; i < base.Columns.Count; ++i)
            {
                var ptr = new IntPtr(i);
                var hdItem = new HDITEM();
                hdItem.mask = HDITEM.Mask.Format;
                if (Win32.SendMessage(hwndHeader, (uint)Win32.HDM_GETITEM, ptr, ref hdItem) != IntPtr.Zero)
                {
                    if (this.SortOrder(base.Columns[i]) == this.m_sortOrder)
                    {
                        if (this.m_isSortAscending)
                        {
                            hdItem.fmt &= ~HDITEM.Format.SortDown;
                            hdItem.fmt |= HDITEM.Format.SortUp;
                        }
                        else
                        {
                            hdItem.fmt &= ~HDITEM.Format.SortUp;
                            hdItem.fmt |= HDITEM.Format.SortDown;
                        }
                    }
                    else
                    {
                        hdItem.fmt &= ~(HDITEM.Format.SortUp | HDITEM.Format.SortDown);
                    }
                    Win32.SendMessage(hwndHeader, (uint)Win32.HDM_SETITEM, ptr, ref hdItem);
                }
            }
            this.m_accessor.UpdateControls(this);
        }

        /// <summary>
        /// Maps a header to its sort order by reference. Any other column gives None.
        /// </summary>
        private StorageViewSortOrder SortOrder(ColumnHeader column)
        {
            if (column == this.m_nameHeader)
            {
                return StorageViewSortOrder.Name;
            }
            if (column == this.m_dateHeader)
            {
                return StorageViewSortOrder.Date;
            }
            if (column == this.m_sizeHeader)
            {
                return StorageViewSortOrder.Size;
            }
            if (column == this.m_typeHeader)
            {
                return StorageViewSortOrder.Type;
            }
            return StorageViewSortOrder.None;
        }

        private StorageViewAccessor m_accessor;

        private StorageViewListener m_listener;

        private StorageViewSortOrder m_sortOrder;

        private StorageItem m_storageItem;

        private StorageItem[] m_sortedChildren;

        /// <summary>
        /// The listing started by the latest Refresh. It becomes null when that listing finishes.
        /// </summary>
        private StorageRequest m_enumChildren;

        /// <summary>
        /// Row indices selected before the current drag entered. Null while no drag hovers.
        /// </summary>
        private List<int> m_saveSelectedIndices;

        /// <summary>
        /// True only while DoDragDrop from this list is running.
        /// </summary>
        private bool m_dragging;

        private StorageItemsDataObject m_draggingDataObject;

        /// <summary>
        /// The effect last computed while hovering over this list. Null when the pointer is
        /// elsewhere or no drag runs.
        /// </summary>
        private DragDropEffects? m_draggingOverEffect;

        private ColumnHeader m_nameHeader;

        private ColumnHeader m_dateHeader;

        private ColumnHeader m_sizeHeader;

        private ColumnHeader m_typeHeader;

        private Cursor m_noCursor;

        private Cursor m_moveCursor;

        private Cursor m_copyCursor;

        /// <summary>
        /// Static, so one clipboard data object is shared by all lists. A new cut, copy or drag
        /// disposes the previous one.
        /// </summary>
        private static StorageItemsDataObject m_clipboardDataObject;

        /// <summary>
        /// Orders children for one sort order and direction. Descending swaps the two arguments
        /// instead of negating the result.
        /// </summary>
        class StorageItemCompare
        : System.Collections.IComparer
        {
            public StorageItemCompare(StorageViewSortOrder sortOrder, bool isSortAscending) {
                this.m_sortOrder = sortOrder;
                this.m_isSortAscending = isSortAscending;
            }
            
            int System.Collections.IComparer.Compare(object x, object y)
            {
                // Because of the swap, descending also reverses the folder grouping: a folder
                // compared with a file gives 1, so folders come last.
                var left = (this.m_isSortAscending ? x : y) as StorageItem;
                var right = (this.m_isSortAscending ? y : x) as StorageItem;
                switch (this.m_sortOrder)
                {
                    case StorageViewSortOrder.Name:
                        if (left.IsFolder && right.IsFolder)
                        {
                            // Names are compared with string.CompareTo, which uses the current
                            // culture.
                            return left.DisplayName.CompareTo(right.DisplayName);
                        }
                        if (left.IsFolder)
                        {
                            return -1;
                        }
                        if (right.IsFolder)
                        {
                            return 1;
                        }
                        return left.DisplayName.CompareTo(right.DisplayName);
                    case StorageViewSortOrder.Date:
                        // Missing dates sort before any date when ascending, and two missing dates
                        // are equal.
                        if (left.Date == null && right.Date == null)
                        {
                            return 0;
                        }
                        if (left.Date == null)
                        {
                            return -1;
                        }
                        if (right.Date == null)
                        {
                            return 1;
                        } else
                        {
                            return left.Date.Value.CompareTo(right.Date.Value);
                        }
                    case StorageViewSortOrder.Size:
                        // Missing sizes sort first when ascending, in the same way as dates.
                        if (left.Size == null && right.Size == null)
                        {
                            return 0;
                        }
                        if (left.Size == null)
                        {
                            return -1;
                        }
                        if (right.Size == null)
                        {
                            return 1;
                        } else
                        {
                            return left.Size.Value.CompareTo(right.Size.Value);
                        }
                    case StorageViewSortOrder.Type:
                        // Folders are equal among themselves and come before files. Files are
                        // ordered by the type text of their Name, not their display name.
                        if (left.IsFolder && right.IsFolder)
                        {
                            return 0;
                        }
                        if (left.IsFolder)
                        {
                            return -1;
                        }
                        if (right.IsFolder)
                        {
                            return 1;
                        }
                        return FileInfo.TypeText(left.Name).CompareTo(FileInfo.TypeText(right.Name));
                    default:
                        return 0;
                }
            }
            
            private StorageViewSortOrder m_sortOrder;
            
            private bool m_isSortAscending;
        }
    }
}
