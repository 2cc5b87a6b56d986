/*
 * A message box built as a form and laid out in code. Create places an optional system icon, a
 * label sized to the text and a centred row of buttons, then sizes the window to fit them. Both
 * Show overloads call Create first. One shows the form modally with a close handler. The other
 * shows it modeless, centred over the top-level parent, with the given control disabled until the
 * form closes. Each button closes the form with its own DialogResult, and its caption comes from
 * the string manager. Sizes and margins are multiplied by the form's current DPI scale.
 */
using System;
using System.Windows.Forms;
using System.Linq;

using System.Drawing;
using Lib;

namespace fennerix
{
    class MessageBoxForm : Form
    {
        /// <summary>
        /// Stretches the icon over its client area; Create sets that area to the icon's own size.
        /// </summary>
        class IconLabel : Control
        {
            System.Drawing.Icon m_icon;

            public IconLabel(System.Drawing.Icon icon)
            {
                this.m_icon = icon;
            }

            protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
            {
                base.OnPaint(e);
                e.Graphics.DrawIcon(this.m_icon, this.ClientRectangle);
            }
        }

        IconLabel m_iconLabel;

        /// <summary>
        /// モーダル表示
        /// </summary>
        public void Show(Form parent, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, Action<DialogResult> closedHandler)
        {
            // 初期化
            Create(text, caption, buttons, icon);

            // 表示
            this.ShowDialog(parent, closedHandler);
        }

        /// <summary>
        /// モードレス表示
        /// </summary>
        public void Show(Control control, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, Action<DialogResult> closedHandler)
        {
            // 初期化
            Create(text, caption, buttons, icon);

            // 表示
            if (control == null)
            {
                // With no control to attach to, the box is centred on the screen instead.
                StartPosition = FormStartPosition.CenterScreen;
                base.Show();
            }
            else
            { 
                Control rootControl = control;
                // Climbs to the topmost parent so the box is centred over the whole window rather
                // than over the control that was passed in.
                while (rootControl.Parent != null)
                {
                    rootControl = rootControl.Parent;
                }

                // Centred over the root window on the screen. Example: root 1000x700 at 100,50 and
                // box 300x200 gives 450,300.
                StartPosition = FormStartPosition.Manual;
                SetBounds(
                    rootControl.Bounds.X + (rootControl.Bounds.Width - this.Bounds.Width) / 2,
                    rootControl.Bounds.Y + (rootControl.Bounds.Height - this.Bounds.Height) / 2,
                    this.Bounds.Width, this.Bounds.Height
                );

                // 親からフォーカスを奪うようにする
                base.Show(control);

                // 操作禁止にする
                bool parentEnabled = control.Enabled;
                // Only a control that was enabled is disabled and re-enabled later, so a control
                // that was already disabled stays disabled after the box closes.
                if (parentEnabled)
                {
                    control.Enabled = false;
                }

                // The handler captures parentEnabled from the moment of showing, not from when the
                // form closes.
                FormClosed += (object o, FormClosedEventArgs args) =>
                {
                    // 操作禁止を戻す
                    if (parentEnabled)
                    {
                        control.Enabled = true;
                    }
                };
            }
        }

        protected override void ProcessUpdateDpi(System.Drawing.SizeF oldDpi, System.Drawing.SizeF newDpi)
        {
            base.ProcessUpdateDpi(oldDpi, newDpi);
        }

        /// <summary>
        /// 画面のセットアップ
        /// </summary>
        void Create(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            AutoScaleMode = AutoScaleMode.Dpi;

            this.MinimizeBox = false;
            this.MaximizeBox = false;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Text = caption;

            // 基準サイズ、基準マージン
            var scale = ControlExtensions.GetCurrentScale(this);

            // ウィンドウ横幅
            int windowWidth = (int)(200 * scale.Width);
            // ウィンドウ縦の最低サイズ
            int windowMinHeight = (int)(600 * scale.Height);
            // ウィンドウ縦の最大サイズ
            int windowMaxHeight = (int)(800 * scale.Height);
            // ウィンドウ端からのマージン
            int vMargin = (int)(24 * scale.Width);
            // ウィンドウ端からのマージン
            int hMargin = (int)(24 * scale.Height);

            // アイコン
            var systemIcon = CreateIcon(icon);
            // The rectangle starts at the margins with zero size, so without an icon both its
            // width and iconLabelMargin stay 0 and the label starts at the left margin.
            var iconRect = new Rectangle(vMargin, hMargin, 0, 0);
            int iconLabelMargin = 0;
            if (systemIcon != null)
            {
                var imageSize = systemIcon.Size;
                iconRect.Width = imageSize.Width;
                iconRect.Height = imageSize.Height;

                // Example at scale 1 with a 32-pixel icon: the icon sits at 24,24 with size 32x32,
                // and the gap before the text is 12.
                m_iconLabel = new IconLabel(systemIcon);
                m_iconLabel.SetBounds(iconRect.X, iconRect.Y, iconRect.Width, iconRect.Height);

                Controls.Add(m_iconLabel);

                // アイコンとテキストの間隔
                iconLabelMargin = vMargin / 2;
            }

            // ラベル
            var label = new Label();
            Controls.Add(label);
            label.AutoSize = false;
            label.Text = text;

            // labelX also counts the right margin, so labelMinWidth and labelMaxWidth are the
            // label widths that make the window 200 and 600 scaled pixels wide. With a 32-pixel
            // icon at scale 1, labelX = 24 + 32 + 12 + 24 = 92, which gives 108 and 508.
            var labelX = vMargin + iconRect.Width + iconLabelMargin + vMargin;
            var labelMinWidth = windowWidth - labelX;
            var labelMaxWidth = windowMinHeight - labelX;
            var labelSize = TextRenderer.MeasureText(text, label.Font);
            int labelWidth = labelMaxWidth;
            // Text that fits on one line keeps its measured width, clamped between the two limits.
            // With limits of 108 and 508, a width of 150 stays 150 and a width of 60 becomes 108.
            if (labelSize.Width < labelMaxWidth)
            {
                labelWidth = Math.Max(labelMinWidth, Math.Min(labelSize.Width, labelMaxWidth));
            }
            else
            {
                // Wider text is fixed to the maximum width and measured again with word wrap,
                // which gives the height of the wrapped lines.
                labelWidth = labelMaxWidth;
                labelSize = TextRenderer.MeasureText(text, label.Font, new Size(labelMaxWidth, windowMaxHeight), TextFormatFlags.WordBreak);
            }
            // The height is capped at the scaled 800; any text beyond that is cut off by the
            // label.
            int labelHeight = Math.Min(labelSize.Height, windowMaxHeight);
            // The x position leaves out the trailing margin that labelX included.
            label.SetBounds(
                vMargin + iconRect.Width + iconLabelMargin,
                hMargin,
                labelWidth,
                labelHeight);

            // アイコンとラベルの縦位置を乗せる
            if (label.Size.Height < iconRect.Height)
            {
                // A label shorter than the icon is centred on it vertically; for example, a
                // 32-high icon at y 24 and a 16-high label put the label at y 32.
                var rect = label.Bounds;
                rect.Location = new Point(rect.X, iconRect.Y + (iconRect.Height - rect.Height) / 2);
                label.Bounds = rect;
            }

            // ボタン
            var windowRealWidth = vMargin + iconRect.Width + iconLabelMargin + labelWidth + vMargin;
            var buttonList = CreateButtons(buttons);
            // Adds each button's width plus a gap, then removes the trailing gap. Two 80-wide
            // buttons with a 24 margin give 80 + 24 + 80 = 184.
            var buttonTotalWidth = buttonList.Aggregate(0, (sum, item) => { return sum + item.Width + vMargin; }) - vMargin;
            // The buttons sit one margin below whichever is lower, the icon or the label.
            var buttonTop = Math.Max(iconRect.Bottom, label.Bounds.Bottom) + hMargin;
            for (int i = 0; i < buttonList.Count; i++)
            {
                var button = buttonList[i];
                Controls.Add(button);
                // Each x is the start of the centred row plus the widths and gaps of the buttons
                // before it. With a content width of 600 and a row of 184, the buttons go at 208
                // and 312.
                button.SetBounds(
                    (windowRealWidth - buttonTotalWidth) / 2 + buttonList.Take(i).Aggregate(0, (sum, item) => { return sum + item.Width + vMargin; }),
                    buttonTop,
                    button.Width,
                    button.Height);
                // Reassigned on every pass, so the last button in the row becomes the accept
                // button for Enter.
                AcceptButton = button;
            }

            // ウィンドウ縦サイズ
            var windowRealHeight = buttonTop + buttonList.First().Height + hMargin;
            // Adds the border and title-bar size (Bounds minus ClientRectangle), so the client
            // area matches the computed content size.
            Size = new Size(
                Bounds.Width - ClientRectangle.Width + windowRealWidth,
                Bounds.Height - ClientRectangle.Height + windowRealHeight);
        }

        /// <summary>
        /// Hand and Stop share Error's value, Exclamation shares Warning's and Asterisk shares
        /// Information's, so those map as well; None gives null and no icon control.
        /// </summary>
        System.Drawing.Icon CreateIcon(MessageBoxIcon icon)
        {
            System.Drawing.Icon result = null;
            switch(icon)
            {
                case MessageBoxIcon.Error:
                    result = System.Drawing.SystemIcons.Error;
                    break;
                case MessageBoxIcon.Question:
                    result = System.Drawing.SystemIcons.Question;
                    break;
                case MessageBoxIcon.Warning:
                    result = System.Drawing.SystemIcons.Warning;
                    break;
                case MessageBoxIcon.Information:
                    result = System.Drawing.SystemIcons.Information;
                    break;
                case MessageBoxIcon.None:
                    break;
            }
            return result;
        }

        /// <summary>
        /// ボタンの生成
        /// </summary>
        System.Collections.Generic.List<Button> CreateButtons(MessageBoxButtons buttons)
        {
            // Buttons are added left to right in the order listed for each case.
            System.Collections.Generic.List<Button> result = new System.Collections.Generic.List<Button>();

            switch (buttons)
            {
                case MessageBoxButtons.OK:
                    result.Add(CreateButton(DialogResult.OK));
                    break;

                case MessageBoxButtons.OKCancel:
                    result.Add(CreateButton(DialogResult.OK));
                    result.Add(CreateButton(DialogResult.Cancel));
                    break;

                case MessageBoxButtons.AbortRetryIgnore:
                    result.Add(CreateButton(DialogResult.Abort));
                    result.Add(CreateButton(DialogResult.Retry));
                    result.Add(CreateButton(DialogResult.Ignore));
                    break;

                case MessageBoxButtons.YesNoCancel:
                    result.Add(CreateButton(DialogResult.Yes));
                    result.Add(CreateButton(DialogResult.No));
                    result.Add(CreateButton(DialogResult.Cancel));
                    break;

                case MessageBoxButtons.YesNo:
                    result.Add(CreateButton(DialogResult.Yes));
                    result.Add(CreateButton(DialogResult.No));
                    break;

                case MessageBoxButtons.RetryCancel:
                    result.Add(CreateButton(DialogResult.Retry));
                    result.Add(CreateButton(DialogResult.Cancel));
                    break;
            }

            return result;
        }

        /// <summary>
        /// ボタン
        /// </summary>
        Button CreateButton(DialogResult result)
        {
            // 基準サイズ、基準マージン
            var scale = ControlExtensions.GetCurrentScale(this);

            // The base size is 80x24, scaled; at 150% scale a button is 120x36.
            var button = new Button { AutoSize = false, Text = ButtonTitle(result), Size = new Size((int)(80 * scale.Width), (int)(24 * scale.Height)) };
            button.Click += (object o, EventArgs args) =>
            {
                // Each button closes the form with the DialogResult it was created for.
                this.CloseModal(result);
            };

            return button;
        }

        /// <summary>
        /// ボタンのタイトル
        /// </summary>
        string ButtonTitle(DialogResult result)
        {
            StringID sid;
            switch(result)
            {
                case DialogResult.OK:
                    sid = StringID.okButtonTitle;
                    break;
                case DialogResult.Yes:
                    sid = StringID.yesButtonTitle;
                    break;
                case DialogResult.No:
                    sid = StringID.noButtonTitle;
                    break;
                case DialogResult.Cancel:
                    sid = StringID.cancelButtonTitle;
                    break;
                case DialogResult.Retry:
                    sid = StringID.retryButtonTitle;
                    break;
                case DialogResult.Ignore:
                    sid = StringID.ignoreButtonTitle;
                    break;
                case DialogResult.Abort:
                    sid = StringID.abortButtonTitle;
                    break;
                default:
                    // Results with no title, such as None, get an empty caption.
                    return "";
            }

            return StringManager.Instance.Get(sid, null);
        }

        void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // MessageBoxForm
            // 
            this.ClientSize = new System.Drawing.Size(274, 229);
            this.Name = "MessageBoxForm";
            this.ResumeLayout(false);
        }
    }
}
