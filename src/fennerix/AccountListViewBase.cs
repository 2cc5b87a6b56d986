/*
 * Generic owner-drawn list base that adds clickable hover buttons to details-view rows and a
 * shared large-icon cell layout. Subclasses register buttons with AddButton. Mouse movement
 * records the row under the pointer as the active item and repaints. DrawItem then draws the
 * buttons on that row only, and a left press inside a button's rectangle runs its action with that
 * row's item. Buttons are fixed 24-pixel squares laid out right to left from the row's right edge
 * in registration order.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace fennerix {
	internal class AccountListViewBase<ItemType> : OwnerDrawListView<ItemType> {
		private ItemType m_activeItem;
		private List<ButtonInfo> m_buttonInfos = new List<ButtonInfo>();

		public AccountListViewBase() : base(true) {
		}

		/// <summary>
		/// Registration order sets the position: the first button added sits at the row's right
		/// edge.
		/// </summary>
		protected void AddButton(ImageSet image, Action<ItemType> action) {
			ButtonInfo info;
			info.Image = image;
			info.Action = action;
			m_buttonInfos.Add(info);
		}
		/// <summary>
		/// The icon is centered horizontally, one scaled spacing from the top. The text fills the
		/// rest of the cell below it, centered both ways and trimmed at a word with an ellipsis.
		/// </summary>
		protected void DrawLargeIcon(DrawContext dc, ImageSet image, string text) {
			SizeF currentDpiScale = CurrentDpiScale();
			int space = (int)(Constants.DRAW_ITEM_SPACE * currentDpiScale.Height);
			Size iconSize = image.CalcSize(currentDpiScale);
			int x = (dc.Size.Width - iconSize.Width) / 2;
			int y = space;
			dc.Draw(image, new Rectangle(x, y, iconSize.Width, iconSize.Height), currentDpiScale);
			Rectangle textRect = new Rectangle(Point.Empty, dc.Size);
			textRect.Y = y + iconSize.Height;
			// Shrinks the text area by the icon block; for example, a 60-pixel cell with text
			// starting at 40 leaves 20 pixels for text.
			textRect.Height -= textRect.Y;
			dc.Draw(text, textRect, DrawContext.Alignment.Center, DrawContext.LineAlignment.Center, StringTrimming.EllipsisWord, false, Font);
		}
		protected override Size LargeIconViewSize() {
			SizeF currentDpiScale = CurrentDpiScale();
			// The square cell side is a 44-pixel icon plus spacing on both sides; each axis is
			// scaled by its own DPI factor and truncated.
			int size = 44 + Constants.DRAW_ITEM_SPACE * 2;
			return new Size((int)(size * currentDpiScale.Width), (int)(size * currentDpiScale.Height));
		}
		protected override void DrawItem(DrawContext dc, ItemType item) {
			base.DrawItem(dc, item);
			if(View == View.Details) {
				// Casting to object gives a reference comparison without needing an equality
				// operator on the unconstrained type parameter.
				if((object)item == (object)m_activeItem) {
					Rectangle itemRect = GetItemRect(ItemIndex(item));
					SizeF currentDpiScale = CurrentDpiScale();
					for(int i = 0; i < m_buttonInfos.Count; ++i) {
						Rectangle rect = ButtonRect(itemRect, i);
						ImageSet image = m_buttonInfos[i].Image;
						Size iconSize = image.CalcSize(currentDpiScale);
						// ButtonRect works in the item rectangle's coordinates; subtracting
						// dc.Origin moves the point into the draw context's coordinates, and the
						// icon is centered in its 24-pixel box.
						dc.Draw(
							image,
							new Rectangle(
								new Point(
									rect.X + (rect.Width - iconSize.Width) / 2 - dc.Origin.X,
									rect.Y + (rect.Height - iconSize.Height) / 2 - dc.Origin.Y),
								iconSize),
							currentDpiScale);
					}
				}
			}
		}

		protected override void OnMouseMove(MouseEventArgs e) {
			base.OnMouseMove(e);
			processMouseMove(e.Location);
		}
		protected override void OnMouseLeave(EventArgs e) {
			base.OnMouseLeave(e);
			// Passes a point outside the client area, so the active item is recomputed from a
			// location no row covers.
			processMouseMove(new Point(-1, -1));
		}
		protected override void OnMouseDown(MouseEventArgs e) {
			base.OnMouseDown(e);
			if(e.Button == MouseButtons.Left) {
				ItemType hitItem = HitTest(e.Location);
				if(hitItem != null) {
					Rectangle itemRect = GetItemRect(ItemIndex(hitItem));
					if(View == View.Details) {
						for(int i = 0; i < m_buttonInfos.Count; ++i) {
							// Only the first button whose rectangle contains the press runs.
							if(ButtonRect(itemRect, i).Contains(e.Location)) {
								m_buttonInfos[i].Action(hitItem);
								break;
							}
						}
					}
				}
			}
		}
		private void processMouseMove(Point location) {
			if(View == View.Details) {
				m_activeItem = HitTest(location);
			}
			// Repaints the whole control on every move, in every view, so the hover buttons follow
			// the pointer at once.
			Invalidate();
		}
		/// <summary>
		/// Example: a row with right edge 500, top 100 and height 40 gives button 0 at x 476, y
		/// 108, and button 1 at x 452.
		/// </summary>
		private Rectangle ButtonRect(Rectangle itemRect, int index) {
			return new Rectangle(itemRect.Right - (index + 1) * 24, itemRect.Top + (itemRect.Height - 24) / 2, 24, 24);
		}

		private struct ButtonInfo {
			public ImageSet Image;
			public Action<ItemType> Action;
		}
	}
}
