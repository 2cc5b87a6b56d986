/*
 * Shows the application's accounts in an owner-drawn list. Every count, index and item lookup
 * reads Application.Instance.Accounts() again, so the view follows that array as it is at call
 * time. In details view each row shows the account icon, the name in a larger font and the
 * description under it, with a separator line. Large-icon view uses the base class's centered
 * layout. Double-click goes to the accessor: connect in details view, edit in any other view.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace fennerix {
	internal class AccountListView : AccountListViewBase<Account> {
		AccountListViewAccessor m_accessor;

		public AccountListView(AccountListViewAccessor accessor) {
			BorderStyle = BorderStyle.FixedSingle;
			m_accessor = accessor;
		}
		public void ApplyLanguage() {
		}

		/// <summary>
		/// Each selected index is looked up in the accounts array as it stands when this is called.
		/// </summary>
		public List<Account> SelectedAccounts() {
			List<Account> ret = new List<Account>();
			foreach(int index in SelectedIndices) {
				ret.Add(Application.Instance.Accounts()[index]);
			}
			return ret;
		}

		protected override int ItemCount() {
			return Application.Instance.Accounts().Length;
		}
		/// <summary>
		/// Linear search by reference equality; returns -1 when the account is not in the current
		/// array.
		/// </summary>
		protected override int ItemIndex(Account item) {
			Account[] items = Application.Instance.Accounts();
			for(int i = 0; i < items.Length; ++i) {
				if(item == items[i]) {
					return i;
				}
			}
			return -1;
		}
		protected override Account Item(int index) {
			return Application.Instance.Accounts()[index];
		}
		protected override int SmallIconViewRowHeight() {
			// Details rows hold the 32-pixel account icon, with the name and description beside it.
			return (int)((32 + Constants.DRAW_ITEM_SPACE * 2) * CurrentDpiScale().Height);
		}
		protected override void DrawItem(DrawContext dc, Account item) {
			// The base class draws first, so this item's icon and text paint over what it
			// produced.
			base.DrawItem(dc, item);
			Account account = item;
			ImageSet image = account.Image;
			SizeF currentDpiScale = CurrentDpiScale();
			int space = (int)(Constants.DRAW_ITEM_SPACE * currentDpiScale.Width);
			if(View == View.Details) {
				Size iconSize = image.CalcSize(currentDpiScale);
				int x = space;
				// The icon is centered vertically. The name starts at the icon's top edge, and the
				// description sits 18 unscaled pixels lower, indented 4.
				int y = (dc.Size.Height - iconSize.Height) / 2;
				dc.Draw(image, new Rectangle(x, y, iconSize.Width, iconSize.Height), CurrentDpiScale());
				x += iconSize.Width + space;
				using(Font font = DrawContext.CreateLargeFont(Font)) {
					dc.Draw(account.Name, new Point(x, y), font);
					dc.Draw(account.Description, new Point(x + 4, y + 18), Font);
				}
				// The separator runs along the row's bottom pixel, inset 4 pixels at each end.
				y = dc.Size.Height - 1;
				dc.DrawLine(new Point(4, y), new Point(dc.Size.Width - 4, y), SystemPens.Control);
			} else if(View == View.LargeIcon) {
				DrawLargeIcon(dc, image, account.Description);
			}
		}
		protected override void OnItemDoubleClick(Account item) {
			if(View == View.Details) {
				m_accessor.Connect(item);
			} else {
				m_accessor.Edit(item);
			}
		}
	}
}
