/*
 * Offers the account types that can be created, as a fixed list of three creator instances built
 * with the view. Details rows show each creator's icon and name over a separator line, and
 * large-icon view uses the base class's centered layout. Double-click passes the creator to the
 * accessor's CreateAccount.
 */
using System.Windows.Forms;

namespace fennerix {
	internal class NewAccountListView : AccountListViewBase<AccountCreator> {
		NewAccountListViewAccessor m_accessor;

		/// <summary>
		/// Array order is display order; ItemIndex compares by reference, so only these exact
		/// instances are found.
		/// </summary>
		AccountCreator[] m_creators = {
			new ZalralinAccountCreator(),
			new AmazonS3AccountCreator(),
			new AmazonS3CompatibleAccountCreator()
		};
		public NewAccountListView(NewAccountListViewAccessor accessor) {
			m_accessor = accessor;
		}
		public void ApplyLanguage() {
		}

		protected override int ItemCount() {
			return m_creators.Length;
		}
		protected override AccountCreator Item(int index) {
			return m_creators[index];
		}
		protected override int ItemIndex(AccountCreator item) {
			for(int i = 0; i < m_creators.Length; ++i) {
				if(item == m_creators[i]) {
					return i;
				}
			}
			return -1;
		}
		protected override void DrawItem(DrawContext dc, AccountCreator item) {
			base.DrawItem(dc, item);
			AccountCreator creator= item;
			ImageSet image = creator.Image;
			int space = Constants.DRAW_ITEM_SPACE;
			if(View == View.Details) {
				System.Drawing.Size iconSize = image.CalcSize(CurrentDpiScale());
				int x = space;
				int y = (dc.Size.Height - iconSize.Height) / 2;
				dc.Draw(image, new System.Drawing.Rectangle(new System.Drawing.Point(x, y), iconSize), CurrentDpiScale());
				x += iconSize.Width + space;
				using(System.Drawing.Font font = DrawContext.CreateLargeFont(Font)) {
					// The name sits 4 pixels below the icon's top edge.
					dc.Draw(creator.Name, new System.Drawing.Point(x, y + 4), font);
				}
				y = dc.Size.Height - 1;
				// The separator runs along the row's bottom pixel, inset 4 pixels at each end.
				dc.DrawLine(new System.Drawing.Point(4, y), new System.Drawing.Point(dc.Size.Width - 4, y), System.Drawing.SystemPens.Control);
			} else if(View == View.LargeIcon) {
				DrawLargeIcon(dc, image, creator.Name);
			}
		}
		/// <summary>
		/// The same double-click acts in every view mode.
		/// </summary>
		protected override void OnItemDoubleClick(AccountCreator item) {
			m_accessor.CreateAccount(item);
		}
	}
}
