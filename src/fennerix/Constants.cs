/*
 * Holds the shared constant values. These cover the application name and identifier, layout and
 * timing numbers, the history limit, element names for the settings XML, a drag-and-drop clipboard
 * format name, log titles and a date format. Config reads CONFIG_LANGUAGE_KEY and CONFIG_LOG_LEVEL
 * as element names under the "config" root.
 */
using System.Windows;
using System.Windows.Forms;

namespace fennerix {
    class Constants {
        public static readonly string APPLICATION_NAME = "fennerix";
        public static readonly string APPLICATION_ID = "solneren.fennerix";
        public readonly static string DISABLE_COPY_HOOK_FILE_NAME = "disablecopyhook.conf";

        /// <summary>
        /// The float literal is widened to double, and the value is zero.
        /// </summary>
        public static readonly double ANIMATION_TIME = 0.0f;
        public static readonly int DRAW_ITEM_SPACE = 4;
        public static readonly double WINDOW_SPACE = 10.0f;
        /// <summary>
        /// 96 DPI is the Windows baseline for 100% scaling. Dividing a screen's DPI by it gives the
        /// scale factor, for example 144 / 96 = 1.5.
        /// </summary>
        public static readonly float DEFAULT_DPI = 96;
        public static readonly int MAX_HISTORY_COUNT = 1000;
        public static readonly string CM_URL = "http://brivelia.jp/jpdoc/guide.html";

        /// <summary>
        /// The CONFIG_*_KEY values are used as XML element names, so they must stay valid element
        /// names. Renaming one makes existing files no longer match.
        /// </summary>
        public static readonly string CONFIG_VERSION_KEY = "configversion";
        public static readonly string CONFIG_ACCOUNTS_KEY = "accounts";
        public static readonly string CONFIG_SHOW_DOCK_ICON_KEY = "showdockicon";
        public static readonly string CONFIG_LANGUAGE_KEY = "language";
        public static readonly string CONFIG_WINDOW_STATE_KEY = "windowstate";
        public static readonly string CONFIG_FEEDBACK_NAME_KEY = "feedbackname";
        public static readonly string CONFIG_FEEDBACK_MESSAGE_KEY = "feedbackmessage";
        public static readonly string CONFIG_NEXT_VERSION_CHECK_KEY = "nextversioncheck";
        public static readonly string CONFIG_LOGIN_ITEM_ENABLED_KEY = "loginitemenabled";
        public static readonly string CONFIG_LOG_LEVEL = "loglevel";

        // CONFIG_ACCOUNTS_KEY
        public static readonly string CONFIG_ACCOUNT_ID_KEY = "accountid";
        /// <summary>
        /// These values must stay equal to Config.ACCOUNT_*_KEY. Otherwise keys written under one
        /// set would not be found under the other.
        /// </summary>
        public static readonly string CONFIG_ACCOUNT_TYPE_KEY = "accounttype";
        public static readonly string CONFIG_ACCOUNT_NAME_KEY = "accountname";
        public static readonly string CONFIG_ACCOUNT_INITIAL_PATH_KEY = "initialpath";
        public static readonly string CONFIG_ACCOUNT_PASS_CODE_KEY = "passcode";

        public static readonly string CF_DND_INTERNAL_STORAGE_PATH_STR = "fennerix-dnd-internal-clipboardformat-2cd566d5-0a1e-4e39-9951-26195bca96bd";

        public static readonly string BRIVELIA_API_LOG_TITLE = "brivelia-api";
        public static readonly string LOCALFILE_LOG_TITLE = "localfile";
        public static readonly string BRIVELIA_LOG_TITLE = "brivelia";
        public static readonly string AMAZONS3_LOG_TITLE = "AmazonS3";

        /// <summary>
        /// In a .NET custom format, "/" becomes the current culture's date separator, and HH is the
        /// 24-hour clock. For example, 3:05:09 PM is written as 15:05:09.
        /// </summary>
        public static readonly string DEFAULT_DATE_FORMAT = "yyyy/MM/dd HH:mm:ss";
    }
}
