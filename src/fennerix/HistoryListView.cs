/*
 * Lists history entries held by the accessor and reads that list on every access rather than
 * keeping a copy. Each 64-pixel row, scaled by DPI, shows an icon for the remote file and the last
 * path segment in a large font. Below that come the owning account's description, then the date
 * and a message in the UI language. Activate selects an entry by ID and scrolls to it, and
 * double-click hands the entry to the application.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace fennerix {
	internal class HistoryListView : AccountListViewBase<History> {
		private HistoryListViewAccessor m_accessor;

		public HistoryListView(HistoryListViewAccessor accessor) {
			m_accessor = accessor;
		}
		/// <summary>
		/// A null ID only scrolls to the first row and still returns true. An unknown ID leaves the
		/// selection alone and returns false.
		/// </summary>
		public bool Activate(string historyID) {
			if(historyID == null) {
				EnsureVisible(0);
				return true;
			} else {
				int index = m_histories.FindIndex(item => item.ID == historyID);
				if(index != -1) {
					SetSelection(new List<int>() { index });
					EnsureVisible(index);
					return true;
				}
			}
			return false;
		}

		protected override int ItemCount() {
			return m_histories.Count;
		}
		protected override int ItemIndex(History item) {
			List<History> histories = m_histories;
			for(int i = 0; i < histories.Count; ++i) {
				if(item == histories[i]) {
					return i;
				}
			}
			return -1;
		}
		protected override History Item(int index) {
			return m_histories[index];
		}
		protected override int SmallIconViewRowHeight() {
			return (int)(64 * CurrentDpiScale().Height);
		}
		protected override void DrawItem(DrawContext dc, History history) {
			base.DrawItem(dc, history);
			SizeF factor = CurrentDpiScale();
			// First throws InvalidOperationException when no account has the history's AccountID.
			Account account = Application.Instance.Accounts().First(item => item.ID == history.AccountID);
			// A null remote path counts as empty for both the icon lookup and the title.
			ImageSet image = FileInfo.IconImage(history.RemotePath ?? "", IconSize.Middle);
			Size iconSize = image.CalcSize(factor);
			Size size = dc.Size;
			int space = (int)(Constants.DRAW_ITEM_SPACE * factor.Width);
			int verticalSpace = (int)(Constants.DRAW_ITEM_SPACE * factor.Height);
			int x = space;
			int y = (size.Height - iconSize.Height) / 2;
			int h = 0;
			dc.Draw(image, new Rectangle(new Point(x, y), iconSize), factor);
			x += iconSize.Width + space;
			y = verticalSpace;
			// Three text lines, each 20 scaled pixels tall: title, description, then date and
			// message. At scale 1.5, h is 30, so the lines start at space, space+30 and space+60
			// inside a 96-pixel row.
			h = (int)(20 * factor.Height);
			using(Font font = DrawContext.CreateLargeFont(Font)) {
				dc.DrawPath(Path.Last(history.RemotePath ?? "", 1), new Rectangle(x, y, size.Width - x, h), DrawContext.Alignment.Left, font);
			}
			// The lines under the title are indented 4 unscaled pixels.
			x += 4;
			y += h;
			dc.Draw(account.Description, new Rectangle(x, y, size.Width - x, h), DrawContext.Alignment.Left, Font);
			y += h;
			// The date uses the localized format string; the Japanese message is chosen only when
			// the system language is Japanese, and English otherwise.
			dc.Draw(string.Format("{0} {1}", history.Date.ToString(StringManager.Instance.Get(StringID.dateTimeFormat)), SystemInfos.Language() == Language.Ja ? history.Message.Ja : history.Message.En), new Rectangle(x, y, size.Width - x, h), DrawContext.Alignment.Left, Font);
			y = size.Height - 1;
			dc.DrawLine(new Point(4, y), new Point(size.Width - 4, y), SystemPens.Control);
		}
		protected override void OnItemDoubleClick(History item) {
			Application.Instance.Activate(item);
		}

		private List<History> m_histories {
			get {
				return m_accessor.Histories;
			}
		}
	}
}
