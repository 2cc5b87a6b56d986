using System;

namespace fennerix
{
    /// <summary>
    /// Resolves an account ID to its management storage. The result arrives later through the
    /// completion handler.
    /// </summary>
    interface HistoryStoreAccessor
    {
        /// <summary>アカウントの管理ストレージを取得する</summary>
        /// <param name="accountID">アカウントのID</param>
        /// <param name="completion">completion handler　管理ストレージの取得が完了したら呼ばれる。</param>
        void AccountRootStorage(string accountID, Action<StorageItem, StorageError> completion);
    }
}
