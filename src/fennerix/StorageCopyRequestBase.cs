/*
 * Base class for copy requests. It runs one inner storage request at a time, keeping it in
 * m_currentRequest so that Cancel can reach it, and it sends any failure through Completion, which
 * sets the state to Completed and calls m_completion on the main queue. ConfirmOverwrite
 * enumerates the target folder, looks for a child with the same name and, if one exists, asks the
 * listener before continuing. The listener is held through a weak reference, so a request never
 * keeps it alive.
 */
using System;

namespace fennerix
{
  abstract class StorageCopyRequestBase : StorageLogHelper, StorageRequest
  {
    /// <summary>
    /// This class sets PrepareConfirming, Confirming and Completed; Cancel checks for Confirming.
    /// </summary>
    protected State m_state;
    protected StorageRequest? m_currentRequest;
    /// <summary>
    /// This class never assigns it, so it must be set before Completion or an overwrite answer
    /// runs.
    /// </summary>
    protected Action<StorageError?> m_completion;
    bool m_doNotConfirm;
    WeakReference<StorageCopyRequestListener?> m_weakListener;
    protected enum State
    {
      Waiting,
      PrepareConfirming,
      Confirming,
      Preparing,
      Copying,
      Completed,
    }
    public abstract string DisplayName { get; }
    public abstract double Progress { get; }
    public abstract void Execute(Action<StorageError?> completion);
    public abstract void Cleanup();
    protected StorageCopyRequestBase(StorageCopyRequestListener? listener, bool doNotConfirm) {
      m_weakListener = new WeakReference<StorageCopyRequestListener?>(listener);
      m_doNotConfirm = doNotConfirm;
    }
    public bool DoNotConfirm {
      get {
        return m_doNotConfirm;
      }
      set {
        m_doNotConfirm = value;
      }
    }
    public virtual void Cancel() {
      m_currentRequest?.Cancel();
      // An open overwrite question is withdrawn; its Abort answer then ends the request.
      if (m_state == State.Confirming) {
        m_listener?.CancelConfirmOverwrite(this);
      }
    }
    /// <summary>
    /// On success the continuation runs directly inside the inner request's callback, while an
    /// error skips the continuation and ends the whole request through Completion.
    /// </summary>
    protected void Execute(StorageRequest request, Action completion) {
      m_currentRequest = request;
      m_currentRequest.Execute((storageError) => {
        m_currentRequest = null;
        if (storageError == null) {
          completion();
        } else {
          Completion(storageError);
        }
      });
    }
    /// <summary>
    /// The state changes on the main queue just before the callback runs, so state updates and
    /// callbacks happen in the same order.
    /// </summary>
    protected void Completion(StorageError? storageError) {
      DispatchQueue.Main.Async(() => {
        m_state = State.Completed;
        m_completion(storageError);
      });
    }
    /// <summary>
    /// With DoNotConfirm set, the continuation runs at once and the target folder is never
    /// enumerated.
    /// </summary>
    public void ConfirmOverwrite(StorageItem fromItem, StorageItem toFolderItem, string fileName, Action completion) {
      if (DoNotConfirm) {
        completion();
        return;
      }
      m_state = State.PrepareConfirming;
      Execute(toFolderItem.EnumChildren(), () => {
        var children = toFolderItem.Children;
        // A null name falls back to the source item's display name.
        fileName = fileName ?? fromItem.DisplayName;
        // The comparison is an exact, case-sensitive string match against each child's display
        // name.
        int i = Array.FindIndex(children, (item) => item.DisplayName == fileName);
        if (i != -1) {
          m_state = State.Confirming;
          // With no listener left to ask, the request ends as if the question were aborted.
          var listener = m_listener;
          if (listener == null) {
            Completion(new StorageError(StorageErrorNS.Code.Canceled));
            return;
          }
          listener.ConfirmOverwrite(this, fromItem.DisplayName, (result, doNotConfirm) => {
            // The listener's "do not ask again" answer is stored, so later ConfirmOverwrite calls
            // skip the question when it is true.
            m_doNotConfirm = doNotConfirm;
            switch (result) {
              case OverwriteConfirmResult.Abort:
                m_completion(new StorageError(StorageErrorNS.Code.Canceled)); // push back cancel
                break;
              // Both ends the request in the same way as Abort. These branches call m_completion
              // directly, so the state is not set to Completed and the call is not posted to the
              // main queue.
              case OverwriteConfirmResult.Both:
                m_completion(new StorageError(StorageErrorNS.Code.Canceled)); // push back cancel
                break;
              case OverwriteConfirmResult.Overwrite:
                completion();
                break;
            }
          });
        } else {
          completion();
        }
      });
    }
    /// <summary>
    /// Returns null once the listener has been collected.
    /// </summary>
    protected StorageCopyRequestListener? m_listener {
      get {
        StorageCopyRequestListener? listener = null;
        if (m_weakListener.TryGetTarget(out listener)) {
          return listener;
        } else {
          return null;
        }
      }
    }
  }
}
