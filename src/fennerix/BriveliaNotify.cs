/*
 * Turns server notification JSON into immutable BriveliaNotify records. buildFrom accepts either
 * an object holding a "notify" array, parsing each element, or a single notification object, and
 * passes each one to getNotify. getNotify maps the "act" string to an action. It then reads either
 * a message notification (room, timestamp, bilingual text) or a file notification. A file
 * notification's path is rebuilt from the percent-decoded prefix and key, with optional metadata
 * for puts. Timestamps are Unix seconds converted to UTC.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace fennerix {
  class BriveliaNotify{
    /// <summary>
    /// getNotify fills this from the "notification" flag, which counts as true when that key is
    /// absent.
    /// </summary>
    public readonly bool Valid;
    public readonly string ID;
    public readonly string Room;
    public readonly BriveliaNotifyNS.Action Action;
    public readonly string Path;
    public readonly DateTimeOffset Date;
    public readonly BriveliaNotifyNS.Message Message;
    public readonly BriveliaNotifyNS.Meta? Meta;
    /// <summary>
    /// Both branches of getNotify pass null here.
    /// </summary>
    public readonly string LocalPath; // if file

    public BriveliaNotify(bool valid, string id, string room, BriveliaNotifyNS.Action action, string path, DateTimeOffset date, BriveliaNotifyNS.Message message, BriveliaNotifyNS.Meta? meta, string localPath = null) {
      this.Valid = valid;
      this.ID = id;
      this.Room = room;
      this.Action = action;
      this.Path = path;
      this.Date = date;
      this.Message = message;
      this.Meta = meta;
      this.LocalPath = localPath;
    }
    
    public override string ToString() {
      // Message notifications carry no path, so they print path=null.
      return string.Format("action={0} room={1} path={2}", Action, Room, Path??"null");
    }

    // --------------------------------------------------------
    //
    static List<BriveliaNotify> buildFrom(JSON json) {
      List<BriveliaNotify> list = new List<BriveliaNotify>();
      try {
        // AsValue yields null when the key is missing, which selects the single-object branch
        // below.
        JSON? notifyJSON = json.AsValue("notify");
        if (notifyJSON != null) {
          foreach(JSON item in notifyJSON.Value) {
            try {
              list.Add(getNotify(item));
            } catch (Exception) {
              // A failing element is routed to JSON.Error.invalidJson; whatever that raises
              // reaches the outer catch, which discards the whole list.
              JSON.Error.invalidJson("notify");
            }
          }
        } else {
          // no list
          list.Add(getNotify(json));
        }
      } catch(Exception) {
        // A parse failure yields null, as opposed to an empty list when "notify" is present but
        // has no elements.
        return null;
      }
      return list;
    }
    static BriveliaNotify getNotify(JSON notifyJSON) {
      // action
      string actionString = notifyJSON["act"].String();
      // Put is only the starting value; an unknown act string goes to invalidJson and, if that
      // returns, the action stays Put.
      BriveliaNotifyNS.Action action = BriveliaNotifyNS.Action.Put;
      switch(actionString) {
      case "put": action = BriveliaNotifyNS.Action.Put; break;
      case "delete": action = BriveliaNotifyNS.Action.Delete; break;
      case "download": action = BriveliaNotifyNS.Action.Download; break;
      case "message": action = BriveliaNotifyNS.Action.Message; break;
      default: JSON.Error.invalidJson("action"); break;
      }

      // notification
      bool notification = notifyJSON.AsValue("notification") == null ? true : notifyJSON.AsValue("notification").Value.Bool();

      // path, room, date
      if (action == BriveliaNotifyNS.Action.Message) {
        // message
        string room = notifyJSON["room"].String();
        int timestampSec = notifyJSON["timestamp"].Int();
        JSON messageJSON = notifyJSON["message"];
        string messageEn = messageJSON["en"].String();
        string messageJp = messageJSON["jp"].String();
        // Epoch plus timestampSec in UTC: a timestamp of 86400 gives 1970-01-02 00:00 with zero
        // offset.
        DateTimeOffset date = new DateTimeOffset(1970, 1, 1, 0, 0, 0, 0, System.TimeSpan.Zero).AddSeconds(timestampSec);
        // Message notifications have no id, path or meta.
        return new BriveliaNotify(notification, null, room, action, null, date, new BriveliaNotifyNS.Message(messageEn, messageJp), null, null);
        
      } else {
        // Only id is optional here; key, prefix, room, timestamp and both message texts are read
        // unconditionally.
        string id = notifyJSON.AsValue("id") == null ? null : notifyJSON.AsValue("id").Value.String();
        string key = notifyJSON["key"].String();
        string prefix = notifyJSON["prefix"].String();
        string room = notifyJSON["room"].String();
        int timestampSec = notifyJSON["timestamp"].Int();
        JSON messageJSON = notifyJSON["message"];
        string messageEn = messageJSON["en"].String();
        string messageJp = messageJSON["jp"].String();
        
        // meta
        BriveliaNotifyNS.Meta? meta = null;
        // Tests the raw act string, so only a literal "put" reads metadata, not an unknown act
        // that fell back to Put.
        if (actionString == "put") {
          JSON? metaJSON = notifyJSON.AsValue("meta");
          if (metaJSON != null) {
            string eTag = metaJSON.Value.AsValue("etag") == null ? null : metaJSON.Value.AsValue("etag").Value.String();
            string dateString = metaJSON.Value.AsValue("date") == null ? null : metaJSON.Value.AsValue("date").Value.String();
            // length is read as a double and later truncated by the long cast, so 1234.9 becomes
            // 1234.
            double? length = metaJSON.Value.AsValue("length") == null ? (double?)null : metaJSON.Value.AsValue("length").Value.Double();
            // A present thumbnail path later gets a leading "/" when the meta is built.
            string thumbnailPath = metaJSON.Value.AsValue("thumbnail") == null ? null : metaJSON.Value.AsValue("thumbnail").Value.String();
          
            // check
            DateTimeOffset dateValue = new DateTimeOffset();
            // The date must match Constants.DEFAULT_DATE_FORMAT exactly under the invariant
            // culture; without a date, dateValue stays the default DateTimeOffset (year 1, zero
            // offset).
            if (dateString != null && !DateTimeOffset.TryParseExact(dateString, Constants.DEFAULT_DATE_FORMAT, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out dateValue))  {
              JSON.Error.invalidJson("date");
            }
          
            // internalize
            meta = new BriveliaNotifyNS.Meta(
              eTag, 
              dateValue,
              length == null ? (long?)null : (long)length, 
              thumbnailPath == null ? null : "/" + thumbnailPath
            );
          }
        }

        // path
        string pathValue = fennerix.Path.Append(fennerix.Path.Append("/", Uri.UnescapeDataString(prefix)), Uri.UnescapeDataString(key));

        // date
        DateTimeOffset date = new DateTimeOffset(1970, 1, 1, 0, 0, 0, 0, System.TimeSpan.Zero).AddSeconds(timestampSec);
        // The path was built from the percent-decoded prefix and key, so "a%20b" arrives as "a b";
        // the date uses the same epoch conversion as messages.
        return new BriveliaNotify(notification, id, room, action, pathValue, date, new BriveliaNotifyNS.Message(messageEn, messageJp), meta, null);
      }
    }
  }
}
