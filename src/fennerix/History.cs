/*
 * Describes one history entry: an action with its account, remote and local paths, date, thumbnail
 * path and message. All fields are set once by the constructor. Two static From overloads convert
 * between the action enum and lowercase strings, and LocalThumbnailPath builds a thumbnail file
 * name from the virtual ID.
 */
using System;

namespace fennerix {
    class History {
        public readonly string NotificationID;
        public readonly HistoryNS.Action Action;
        public readonly string AccountID;
        public readonly string RemotePath;
        public readonly DateTimeOffset Date;
        public readonly string ThumbnailPath;
        public readonly HistoryNS.Message Message;
        public readonly string LocalPath;

        /// <summary>
        /// The match is exact and case-sensitive. Any other text, including null, gives null, so
        /// callers must handle an unknown action.
        /// </summary>
        public static HistoryNS.Action? From(string text) {
            switch (text) {
                case "download":
                    return HistoryNS.Action.Download;
                case "upload":
                    return HistoryNS.Action.Upload;
                case "delete":
                    return HistoryNS.Action.Delete;
                case "message":
                    return HistoryNS.Action.Message;
                default:
                    return null;
            }
        }
        /// <summary>
        /// This is the inverse of the overload above. A value outside the four listed cases gives
        /// null.
        /// </summary>
        public static string From(HistoryNS.Action action) {
            switch (action) {
                case HistoryNS.Action.Download:
                    return "download";
                case HistoryNS.Action.Upload:
                    return "upload";
                case HistoryNS.Action.Delete:
                    return "delete";
                case HistoryNS.Action.Message:
                    return "message";
                default:
                    return null;
            }
        }

        /// <summary>
        /// The base class returns "". Because the property is virtual, a derived type can supply
        /// the key that LocalThumbnailPath uses.
        /// </summary>
        public virtual string ID {
            get {
                return "";
            }
        }

        public History(string notificationID, HistoryNS.Action action, string accountID, string remotePath, DateTimeOffset date, string thumbnailPath, HistoryNS.Message message, string localPath) {
            this.NotificationID = notificationID;
            this.Action = action;
            this.AccountID = accountID;
            this.RemotePath = remotePath;
            this.Date = date;
            this.ThumbnailPath = thumbnailPath;
            this.Message = message;
            this.LocalPath = localPath;
        }

        public string LocalThumbnailPath() {
            // The file name is the ID followed by ".dat" under the "thumbnails" history directory.
            // For example, ID "abc" gives abc.dat.
            return SystemInfos.HistoryFileDirectory("thumbnails").Append(ID) + ".dat";
        }
    }
}
