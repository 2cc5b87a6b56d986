/*
 * Base class that gives subclasses logging through the application's logger. rlog writes an info
 * line and returns the text it was given, so it can be used inline inside an expression. clog
 * writes an error line only when an error is present.
 */
namespace fennerix
{
  /// <summary>
  /// ログ記録と一連の処理の確認
  /// </summary>
  class StorageLogHelper
  {
    protected Logger logger {
      get {
        return Application.Instance.Logger;
      }
    }
    protected string rlog(string title, string log) {
      logger.I(title + ":" + log);
      return log;
    }
    protected void clog(string title, string log, StorageError? error) {
      if (error != null) {
        logger.E(title + ":" + log + " -> " + "failed:" + error.ToString());
      }
    }
    protected string rlog(string title, string log, StorageItem storageItem) {
      // The root name is logged together with the path, because FullPath leaves the root out.
      var root = StorageItemUtil.Root(storageItem);
      var path = StorageItemUtil.FullPath(storageItem);
      logger.I(title + ":" + root.Name + " " + log + " " + path);
      return log;
    }
    protected void clog(string title, string log, StorageError? error, StorageItem storageItem) {
      // The root and path are worked out even when there is no error to log.
      var root = StorageItemUtil.Root(storageItem);
      var path = StorageItemUtil.FullPath(storageItem);
      if (error != null) {
        logger.E(title + ":" + root.Name + " " + log + " " + path + " -> " + "failed:" + error.ToString());
      }
    }
    /// <summary>
    /// An S3 error is first converted into a StorageError; null stays null, so nothing is logged.
    /// </summary>
    protected void clog(string title, string log, LibS3.S3Error? s3Error, StorageItem storageItem) {
      clog(title, log, s3Error == null ? null : AmazonS3StorageItem.ToStorageError(s3Error), storageItem);
    }
  }
}
