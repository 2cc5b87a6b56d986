/*
 * Declares two interfaces a host implements: one fetches an account's root storage by ID through a
 * completion callback, the other exposes the history list.
 */
using LibS3.ACL;
using System;
using System.Collections.Generic;
using System.Net.Cache;

namespace fennerix
{
    /// <summary>
    /// Its member matches HistoryStoreAccessor's exactly, so one public method can implement both.
    /// </summary>
    interface HistoryThumbnailDownloaderAccessor
    {
        /// <summary>アカウントの管理ストレージを取得する</summary>
        /// <param name="accountID">アカウントのID</param>
        /// <param name="completion">completion handler　管理ストレージの取得が完了したら呼ばれる。</param>
        void AccountRootStorage(string accountID, Action<StorageItem, StorageError> completion);
    }

    interface HistoryListViewAccessor
    {
        /// <summary>履歴情報を取得する</summary>
        /// <value>履歴情報のリスト</value>
        List<History> Histories { get; }
    }
}
