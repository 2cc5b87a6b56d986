/*
 * Keeps requests in insertion order, each with a state in m_state that starts as Waiting.
 * CheckAndExecuteQueue starts the first waiting request if fewer than m_parallelCount are
 * Processing, and each finished request sets its final state, is cleaned up and triggers the check
 * again, so the queue keeps refilling itself. Example with a limit of 2: appending A and B starts
 * both, appending C leaves it waiting, and C starts when A finishes. Listeners are told after
 * every append, removal, cancel and finish.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace fennerix
{
  /// <summary>
  /// リストのリクエストされた通信をキューとして貯めて順に処理を行っていく。
  /// リストのリクエスト終了を待たずキャンセルできる。
  /// </summary>
  class StorageRequestQueue : StorageLogHelper, IEnumerable<StorageRequest>
  {
    readonly string LOG = "request";
    /// <summary>
    /// The highest number of requests that may be Processing at the same time.
    /// </summary>
    readonly int m_parallelCount = 2;
    readonly List<StorageRequest> m_queue = new List<StorageRequest>();
    /// <summary>
    /// Holds one entry for each queued request; Remove, RemoveAt and Cleanup delete entries
    /// together with their requests.
    /// </summary>
    Dictionary<StorageRequest, StorageRequestState> m_state = new Dictionary<StorageRequest, StorageRequestState>();
    // リスナー
    List<StorageRequestQueueListener> m_listeners = new List<StorageRequestQueueListener>();

    public StorageRequest this [int index] {
      get {
        return m_queue[index];
      }
    }
    public IEnumerator<StorageRequest> GetEnumerator() {
      foreach (var item in m_queue) {
        yield return item;
      }
    }
    IEnumerator IEnumerable.GetEnumerator() {
      return GetEnumerator();
    }
    /// <summary>
    /// リクエスト数を返す
    /// </summary>
    public int Count {
      get {
        return m_queue.Count();
      }
    }
    int Index(StorageRequest request) {
      return m_queue.FindIndex((item) => item == request);
    }
    /// <summary>
    /// リストの最後に通信リクエストを足す。
    /// </summary>
    /// <param name="request"></param>
    public void Append(StorageRequest request) {
      m_queue.Add(request);
      // The state must be set before the check runs, because the check reads m_state for every
      // queued request.
      m_state[request] = StorageRequestState.Waiting;

      CheckAndExecuteQueue();
      foreach (var listener in m_listeners) {
        listener.StorageRequestQueueModified(this);
      }
    }
    /// <summary>
    /// リストから削除する。
    /// </summary>
    /// <param name="storageRequest"></param>
    public void Remove(StorageRequest storageRequest) {
      // Removing a request does not cancel it; it only leaves the queue and is cleaned up after
      // the listeners are told.
      var i = m_queue.FindIndex(item => item == storageRequest);
      if (i != -1) {
        var request = m_queue[i];
        m_state.Remove(request);
        m_queue.RemoveAt(i);
        foreach (var listener in m_listeners) {
          listener.StorageRequestQueueModified(this);
        }
        request.Cleanup();
      }
    }
    /// <summary>
    /// 指定インデックスの通信リクエストをリストから削除する。
    /// </summary>
    /// <param name="index"></param>
    public StorageRequest RemoveAt(int index) {
      var request = m_queue[index];
      m_state.Remove(request);
      m_queue.RemoveAt(index);
      foreach (var listener in m_listeners) {
        listener.StorageRequestQueueModified(this);
      }
      request.Cleanup();
      return request;
    }
    /// <summary>
    /// 指定したリクエストをキャンセルする。
    /// </summary>
    /// <param name="storageRequest"></param>
    public void Cancel(StorageRequest storageRequest) {
      // A request that is not in the queue is ignored and no listener is told.
      if (!m_state.ContainsKey(storageRequest)) {
        return;
      }
      switch (m_state[storageRequest]) {
        case StorageRequestState.Waiting:
          // A canceled waiting request is never started, because the check only starts requests in
          // the Waiting state.
          m_state[storageRequest] = StorageRequestState.Canceled; // キャンセルフラグ付けする
          break;
        case StorageRequestState.Processing:
          storageRequest.Cancel();
          break;
      }
      foreach (var listener in m_listeners) {
        listener.StorageRequestQueueModified(this);
      }
    }
    public void Add(StorageRequestQueueListener listener) {
      m_listeners.Add(listener);
    }
    public void Remove(StorageRequestQueueListener listener) {
      var i = m_listeners.FindIndex(item => item == listener);
      // The listener must have been added first; if it was not, the index is -1 and RemoveAt
      // throws.
      m_listeners.RemoveAt(i);
    }
    public StorageRequestState? State(StorageRequest storageRequest) {
      // A request that is not in the queue throws KeyNotFoundException instead of returning null.
      return m_state[storageRequest];
    }
    /// <summary>
    /// すべてのリクエストを取り消してクリーンアップする（同じリクエストは使い回せない）
    /// </summary>
    public void Cleanup() {
      m_queue.ForEach((item) => {
        // Processing requests are canceled before cleanup; requests in any other state are only
        // cleaned up.
        if (m_state[item] == StorageRequestState.Processing) {
          item.Cancel();
        }
        item.Cleanup();
      });
      m_queue.Clear();
      m_state.Clear();
    }
    void CheckAndExecuteQueue() {
      // Counts the running requests to compare them with the limit.
      var count = 0;
      foreach (var storageRequest in m_state.Keys) {
        switch (m_state[storageRequest]) {
          case StorageRequestState.Processing:
            ++count;
            break;
        }
      }
      if (count >= m_parallelCount) {
        return;
      }
      // The first waiting request in queue order starts; canceled, completed and failed requests
      // are skipped.
      foreach (var request in m_queue) {
        switch (m_state[request]) {
          case StorageRequestState.Waiting:
            m_state[request] = StorageRequestState.Processing;
            // PutFileなど失敗する場合もある。1つの失敗で全ての処理を中止する必要はないので、
            // 実行が終わったことで発行と処理終りを一貫して管理する。
            request.Execute((storageError) => {
              if (storageError == null) {
                m_state[request] = StorageRequestState.Completed;
              } else {
                m_state[request] = storageError.IsCanceled ? StorageRequestState.Canceled : StorageRequestState.Failed;
                logger.E($"{LOG}:{request.DisplayName} {storageError}");
              }
              request.Cleanup();
              CheckAndExecuteQueue();
              foreach (var listener in m_listeners) {
                listener.StorageRequestQueueModified(this);
              }
            });
            // Only one request starts per call; the next one starts when a completion callback
            // calls the check again.
            return;
        }
      }
    }
  }
}
