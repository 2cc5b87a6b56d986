using System;
using System.Collections.Generic;
using System.Drawing;

namespace fennerix
{
    /// <summary>
    /// Activate may run on a background thread, so it must not touch Windows Forms controls.
    /// Completion from Open may report either an item or an error.
    /// </summary>
    interface Account
	{
		/// <summary>アカウントのユニークな文字列　（保守情報が見れちゃうので、開示はしない感じで）</summary>
		string ID { get; }
		/// <summary>アカウントのわかりやすい名前</summary>
		string Name { get; }
		/// <summary>アカウントの説明文</summary>
		string Description { get; }
		/// <summary>アカウントのプロフィール画像</summary>
		ImageSet Image { get; }
		/// <summary>最初に開かれるルートストレージ</summary>
		string InitialPath { get; }
        /// <summary>パスワード</summary>
        string PassCode { get; }

        /// <summary>有料アカウントかどうか</summary>
        bool IsPayedAccount { get; }

        /// <summary>無料アカウントの機能制限</summary>
        FreeTrialRestrict HasFreeTrialRestrict { get; }
	
		/// <summary>アカウントの情報を丸写しする。</summary>
		/// <param name="from">このアカウントの情報が引き継がれる。</param>
		void Copy(Account from);
		/// <summary>アカウントの情報をコンフィグ形式に複写</summary>
		/// <returns>作られたコンフィグ</returns>
		Dictionary<string, string> ToConfig();
		/// <summary>アカウントの編集コントロールを作る</summary>
		/// <param name="accessor">アカウントからアクセスできる機能群</param>
		/// <returns>編集コントロールが返される</returns>
		AccountEditControl CreateEditControl(AccountEditControlAccessor accessor);
		/// <summary>アカウントの有効化。バックグラウンドスレッドから呼び出される場合がある。（接続チェック用にユーザーティケット情報を取得する時など）</summary>
		void Activate();
		/// <summary>アカウントの無効化</summary>
		void Deactivate();
		/// <summary>アカウントの情報が更新された後に実行</summary>
		void Updated();
		/// <summary>アカウントを削除する前に実行</summary>
		void PrepareRemove();
		/// <summary>アカウントを開く処理</summary>
		/// <param name="forinternal">こっそり取得するかどうかを指示</param>
		/// <param name="completion">get completion handler　取得完了またはエラー時に呼ばれる完了ハンドラー</param>
		void Open(bool forinternal, Action<StorageItem, StorageError> completion);
		/// <summary>アカウントを閉じられた時に実行</summary>
		/// <param name="storageItem">ルートアイテム</param>
		void Closed(StorageItem storageItem);
	}


	/// <summary>
	/// Builds the edit control for an account that does not exist yet. The finished account reaches
	/// the list through the accessor's Add.
	/// </summary>
	interface AccountCreator
	{
		/// <summary>作成できるアカウントのわかりやすい名前</summary>
		string Name { get; }
		/// <summary>アカウントの説明文</summary>
		string Description { get; }
		/// <summary>アカウントのプロフィール画像</summary>
		ImageSet Image { get; }

		/// <summary>アカウントの作成に必要な手続きを入力するための編集コントロールを作る</summary>
		/// <param name="accessor">アカウントを登録できる場所</param>
		/// <returns>編集コントロールが返される</returns>
		AccountEditControl CreateEditControl(AccountEditControlAccessor accessor);
	}

	/// <summary>
	/// Callbacks from an edit control to the container hosting it. Add registers a new account,
	/// while Update applies edits to an existing one. Layouts should scale by CurrentDpiScale.
	/// </summary>
	interface AccountEditControlAccessor
	{
		/// <summary> 新規アカウントの登録</summary>
		/// <param name="newAccount">登録するアカウント</param>
		void Add(Account newAccount);
		/// <summary>アカウント情報の更新</summary>
		/// <param name="account">編集するアカウント</param>
		void Update(Account account);
		/// <summary>編集プロセスの終了　ウィンドウを閉じるなど</summary>
		/// <param name="sender">終了するプロセスを始めたコントロール</param>
		void Close(AccountEditControl sender);
		/// <summary>現在のディスプレイのDPI情報</summary>
		/// <returns>DPI情報を返す　この情報をコントロールのレイアウトに与えて下さい。</returns>
		SizeF CurrentDpiScale();
		/// <summary>このコントロールを所有しているコンテナにアラートを送る。</summary>
		/// <param name="message">アラート文字列　値がnullの時は表示しない。</param>
		/// <param name="closeHandler">アラートを閉じた時に実行される。</param>
		void Alert(string message, System.Action closeHandler = null);
	}

	/// <summary>
	/// Actions the account list passes to its owner for the chosen account.
	/// </summary>
	interface AccountListViewAccessor
	{
		/// <summary>指定したアカウントに接続を開始</summary>
		/// <param name="account">接続するアカウント</param>
		void Connect(Account account);
		/// <summary>指定したアカウントを編集</summary>
		/// <param name="account">編集するアカウント</param>
		void Edit(Account account);
		/// <summary>指定したアカウントを削除</summary>
		/// <param name="account">削除するアカウント</param>
		void Remove(Account account);
	}
}
