/*
 * A base user control for adding or editing an account. The constructor chooses between add and
 * update by whether an account was passed, and fixes the ID that subclasses use when they build a
 * temporary account in CreateTempAccount. EditPassCode opens a dialog and, once it closes, stores
 * the encoded pass code in m_newEncodedPassCode for the subclass. Save and Cancel hand off to the
 * accessor, which also closes the control. InitializeImage must run before EditPassCode, because
 * the dialog takes its image from the label that InitializeImage creates.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Lib;

namespace fennerix
{
    class AccountEditControl : UserControl
    {
        /// <summary>
        /// Null until the pass-code dialog closes with OK or Ignore; any other result keeps the
        /// previous value.
        /// </summary>
        protected string m_newEncodedPassCode;

        AccountEditControlAccessor m_accessor;
        ImageSetLabel m_imageSetLabel;
        bool m_edit;
        string m_accountID;
        PassCodeEditForm m_passCodeEditForm;

        protected AccountEditControl(AccountEditControlAccessor accessor, Account editAccount): base()
        {
            m_accessor = accessor;
            // True when an existing account was given; Save then calls Update instead of Add.
            m_edit = (editAccount != null);
            // A new account gets one GUID string here, so every CreateTempAccount call in this
            // control sees the same ID.
            m_accountID = editAccount?.ID ?? Guid.NewGuid().ToString();
        }

        protected AccountEditControl()
        {
        }

        public string AccountName
        {
            get
            {
                // Rebuilt by the subclass on every read.
                return CreateTempAccount(m_accountID).Name;
            }
        }

        public virtual void ApplyLanguage()
        {
            // Only reaches the dialog while it is open, since the close handler clears this
            // reference.
            m_passCodeEditForm?.ApplyLanguage();
        }

        protected void InitializeImage(Panel parent, ImageSet image)
        {
            // The label asks the accessor for the scale through this callback each time it needs
            // it, rather than keeping one fixed value.
            m_imageSetLabel = new ImageSetLabel(parent, image, ()=> { return m_accessor.CurrentDpiScale(); });
        }

        /// <summary>
        /// パスコード編集メニュー
        /// </summary>
        protected void EditPassCode()
        {
            var account = CreateTempAccount(m_accountID);

            PassCodeEditForm form = new PassCodeEditForm(account, m_imageSetLabel.Image);
            form.ShowDialog(this.ParentForm, (DialogResult result) =>
            {
                m_passCodeEditForm = null;
                switch (result)
                {
                    case DialogResult.OK:
                        // 新規作成 または 確認後にパスコードを変更
                        m_newEncodedPassCode = AccountPassCode.EncodedPassCode(form.PassCode, account);
                        break;
                    case DialogResult.Ignore:
                        // 空のパスコードの設定
                        m_newEncodedPassCode = AccountPassCode.EncodedEmptyPassCode(account);
                        break;
                }
            });

            m_passCodeEditForm = form;
        }

        /// <summary>
        /// 新規追加 or 編集完了による保存
        /// </summary>
        protected void Save(Account account)
        {
            if (m_edit)
            {
                m_accessor.Update(account);
            }
            else
            {
                m_accessor.Add(account);
            }

            // Runs after both Update and Add, so a save always closes the control.
            m_accessor.Close(this);
        }
        /// <summary>
        /// キャンセル
        /// </summary>
        protected void Cancel()
        {
            m_accessor.Close(this);
        }

        /// <summary>
        /// アカウントの編集
        /// </summary>
        protected virtual Account CreateTempAccount(string id)
        {
            return null;
        }

        /// <summary>
        /// アラート
        /// </summary>
        protected void Alert(string message, Action closeHandler = null)
        {
            m_accessor.Alert(message, closeHandler);
        }

        protected string AccountID
        {
            get
            {
                return m_accountID;
            }
        }
    }
}
