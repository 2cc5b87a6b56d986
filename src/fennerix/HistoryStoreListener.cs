namespace fennerix
{
    /// <summary>
    /// Notifications from a HistoryStore. Appended and Removed pass only the changed indices, so a
    /// listener can update just those rows. HistoryLoaded reports that the initial read has
    /// finished.
    /// </summary>
    interface HistoryStoreListener
    {
        /// <summary> 履歴データの読み込みが終了したことを通知する。</summary>
        /// <param name="sender"> アラートを発生したオブジェクト</param>
        void HistoryLoaded(HistoryStore sender);

        /// <summary>履歴に登録されているアイテムの更新日時が変わったので、アイテムのサムネイルを更新したいことを通知する。</summary>
        /// <param name="sender"> アラートを発生したオブジェクト</param>
        /// <param name="history">更新する履歴</param>
        void HistoryThumbnailUpdated(HistoryStore sender, History history);

        /// <summary>履歴が更新された時の処理　更新したインデックスが返される。</summary>
        /// <param name="sender">履歴ストア</param>
        /// <param name="indices">変化したインデックス</param>
        void HistoryAppended(HistoryStore sender, int[] indices);

        /// <summary>履歴のアイテムを削除した時に処理　更新したインデックスが返される。</summary>
        /// <param name="sender">履歴ストア</param>
        /// <param name="indices">削除したインデックス</param>
        void HistoryRemoved(HistoryStore sender, int[] indices);
    }
}
