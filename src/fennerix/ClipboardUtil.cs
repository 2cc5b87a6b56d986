/*
 * Maps Windows clipboard format numbers to readable names. The predefined formats are fixed
 * numbers. The shell formats get their numbers at type initialization, when Register registers
 * each name string. m_formatStringMap joins both sets to their symbol names. FormatString checks
 * that map first, then asks Windows for the registered name, then falls back to a hex string.
 * Every ID is held as a short, and FormatString narrows its int argument the same way, so map keys
 * and lookups agree. Static fields initialize in textual order, and the declarations below rely on
 * that order.
 */
using System;
using System.Collections.Generic;
using static Win32;

namespace fennerix
{
    /// <summary>
    /// クリップボードユーティリティ。
    /// </summary>
    class ClipboardUtil
    {
        /// <summary>
        /// テキスト形式
        /// </summary>
        public static readonly short CF_TEXT            = 1;
        /// <summary>
        /// ビットマップ形式
        /// </summary>
        public static readonly short CF_BITMAP          = 2;
        /// <summary>
        /// メタファイル形式
        /// </summary>
        public static readonly short CF_METAFILEPICT    = 3;
        /// <summary>
        /// シンボリックリンク形式
        /// </summary>
        public static readonly short CF_SYLK            = 4;
        /// <summary>
        /// 表形式
        /// </summary>
        public static readonly short CF_DIF             = 5;
        /// <summary>
        /// TIFFイメージ形式
        /// </summary>
        public static readonly short CF_TIFF            = 6;
        /// <summary>
        /// 英語のOEM文字セット形式
        /// </summary>
        public static readonly short CF_OEMTEXT         = 7;
        /// <summary>
        /// DIB形式
        /// </summary>
        public static readonly short CF_DIB             = 8;
        /// <summary>
        /// パレット
        /// </summary>
        public static readonly short CF_PALETTE         = 9;
        /// <summary>
        /// ペンデータ
        /// </summary>
        public static readonly short CF_PENDATA         = 10;
        /// <summary>
        /// RIFF形式
        /// </summary>
        public static readonly short CF_RIFF            = 11;
        /// <summary>
        /// WAVE形式
        /// </summary>
        public static readonly short CF_WAVE            = 12;
        /// <summary>
        /// Unicode文字セット形式
        /// </summary>
        public static readonly short CF_UNICODETEXT     = 13;
        /// <summary>
        /// 拡張メタファイル形式
        /// </summary>
        public static readonly short CF_ENHMETAFILE     = 14;
        /// <summary>
        /// ファイル名一覧形式
        /// </summary>
        public static readonly short CF_HDROP           = 15;
        /// <summary>
        /// ロケール
        /// </summary>
        public static readonly short CF_LOCALE          = 16;
        /// <summary>
        /// V5ヘッダー付DIB
        /// </summary>
        public static readonly short CF_DIBV5           = 17;
        /// <summary>
        /// オーナー描画形式
        /// </summary>
        public static readonly short CF_OWNERDISPLAY    = 128;
        /// <summary>
        /// プライベート形式の表示用テキスト
        /// </summary>
        public static readonly short CF_DSPTEXT         = 129;
        /// <summary>
        /// プライベート形式の表示用ビットマップ
        /// </summary>
        public static readonly short CF_DSPBITMAP       = 130;
        /// <summary>
        /// プライベート形式の表示用メタファイル形式
        /// </summary>
        public static readonly short CF_DSPMETAFILEPICT = 131;
        /// <summary>
        /// プライベート形式の表示用拡張メタファイル形式
        /// </summary>
        public static readonly short CF_DSPENHMETAFILE  = 142;

        /// <summary>
        /// Each string below is the name passed to Register. Different names get different IDs,
        /// while registering the same name again yields the same ID, which CFSTR_INETURLA relies on
        /// by reusing CFSTR_SHELLURL.
        /// </summary>
        public static readonly string CFSTR_SHELLIDLIST = "Shell IDList Array";
        public static readonly string CFSTR_SHELLIDLISTOFFSET = "Shell Object Offsets";
        public static readonly string CFSTR_NETRESOURCES = "Net Resource";
        public static readonly string CFSTR_FILEDESCRIPTORA = "FileGroupDescriptor";
        public static readonly string CFSTR_FILEDESCRIPTORW = "FileGroupDescriptorW";
        public static readonly string CFSTR_FILECONTENTS = "FileContents";
        public static readonly string CFSTR_FILENAMEA = "FileName";
        public static readonly string CFSTR_FILENAMEW = "FileNameW";
        public static readonly string CFSTR_PRINTERGROUP = "PrinterFriendlyName";
        public static readonly string CFSTR_FILENAMEMAPA = "FileNameMap";
        public static readonly string CFSTR_FILENAMEMAPW = "FileNameMapW";
        public static readonly string CFSTR_SHELLURL = "UniformResourceLocator";
        /// <summary>
        /// Reads CFSTR_SHELLURL, so it must stay below that field: static initializers run top to
        /// bottom, and placed above it this field would be null.
        /// </summary>
        public static readonly string CFSTR_INETURLA = CFSTR_SHELLURL;
        public static readonly string CFSTR_INETURLW = "UniformResourceLocatorW";
        public static readonly string CFSTR_PREFERREDDROPEFFECT = "Preferred DropEffect";
        public static readonly string CFSTR_PERFORMEDDROPEFFECT = "Performed DropEffect";
        public static readonly string CFSTR_PASTESUCCEEDED = "Paste Succeeded";
        public static readonly string CFSTR_INDRAGLOOP = "InShellDragLoop";
        public static readonly string CFSTR_MOUNTEDVOLUME = "MountedVolume";
        public static readonly string CFSTR_PERSISTEDDATAOBJECT = "PersistedDataObject";
        public static readonly string CFSTR_TARGETCLSID = "TargetCLSID";
        public static readonly string CFSTR_LOGICALPERFORMEDDROPEFFECT = "Logical Performed DropEffect";
        public static readonly string CFSTR_AUTOPLAY_SHELLIDLISTS = "Autoplay Enumerated IDList Array";
        public static readonly string CFSTR_UNTRUSTEDDRAGDROP = "UntrustedDragDrop";
        public static readonly string CFSTR_FILE_ATTRIBUTES_ARRAY = "File Attributes Array";
        public static readonly string CFSTR_INVOKECOMMAND_DROPPARAM = "InvokeCommand DropParam";
        public static readonly string CFSTR_SHELLDROPHANDLER = "DropHandlerCLSID";
        public static readonly string CFSTR_DROPDESCRIPTION = "DropDescription";

        /// <summary>
        /// These calls run during type initialization, in this order, after every CFSTR_ string
        /// above has been set. Each one registers its name through RegisterClipboardFormat and
        /// stores the resulting ID; a failed registration leaves 0 in the field.
        /// </summary>
        public static readonly short CF_SHELLIDLIST = Register(CFSTR_SHELLIDLIST);
        public static readonly short CF_SHELLIDLISTOFFSET = Register(CFSTR_SHELLIDLISTOFFSET);
        public static readonly short CF_NETRESOURCES = Register(CFSTR_NETRESOURCES);
        public static readonly short CF_FILEDESCRIPTORA = Register(CFSTR_FILEDESCRIPTORA);
        public static readonly short CF_FILEDESCRIPTORW = Register(CFSTR_FILEDESCRIPTORW);
        public static readonly short CF_FILECONTENTS = Register(CFSTR_FILECONTENTS);
        public static readonly short CF_FILENAMEA = Register(CFSTR_FILENAMEA);
        public static readonly short CF_FILENAMEW = Register(CFSTR_FILENAMEW);
        public static readonly short CF_PRINTERGROUP = Register(CFSTR_PRINTERGROUP);
        public static readonly short CF_FILENAMEMAPA = Register(CFSTR_FILENAMEMAPA);
        public static readonly short CF_FILENAMEMAPW = Register(CFSTR_FILENAMEMAPW);
        public static readonly short CF_SHELLURL = Register(CFSTR_SHELLURL);
        /// <summary>
        /// Registers the same string as CF_SHELLURL, so both fields hold one and the same ID.
        /// </summary>
        public static readonly short CF_INETURLA = Register(CFSTR_INETURLA);
        public static readonly short CF_INETURLW = Register(CFSTR_INETURLW);
        public static readonly short CF_PREFERREDDROPEFFECT = Register(CFSTR_PREFERREDDROPEFFECT);
        public static readonly short CF_PERFORMEDDROPEFFECT = Register(CFSTR_PERFORMEDDROPEFFECT);
        public static readonly short CF_PASTESUCCEEDED = Register(CFSTR_PASTESUCCEEDED);
        public static readonly short CF_INDRAGLOOP = Register(CFSTR_INDRAGLOOP);
        public static readonly short CF_MOUNTEDVOLUME = Register(CFSTR_MOUNTEDVOLUME);
        public static readonly short CF_PERSISTEDDATAOBJECT = Register(CFSTR_PERSISTEDDATAOBJECT);
        public static readonly short CF_TARGETCLSID = Register(CFSTR_TARGETCLSID);
        public static readonly short CF_LOGICALPERFORMEDDROPEFFECT = Register(CFSTR_LOGICALPERFORMEDDROPEFFECT);
        public static readonly short CF_AUTOPLAY_SHELLIDLISTS = Register(CFSTR_AUTOPLAY_SHELLIDLISTS);
        public static readonly short CF_UNTRUSTEDDRAGDROP = Register(CFSTR_UNTRUSTEDDRAGDROP);
        public static readonly short CF_FILE_ATTRIBUTES_ARRAY = Register(CFSTR_FILE_ATTRIBUTES_ARRAY);
        public static readonly short CF_INVOKECOMMAND_DROPPARAM = Register(CFSTR_INVOKECOMMAND_DROPPARAM);
        public static readonly short CF_SHELLDROPHANDLER = Register(CFSTR_SHELLDROPHANDLER);
        public static readonly short CF_DROPDESCRIPTION = Register(CFSTR_DROPDESCRIPTION);

        /// <summary>
        /// Must be declared after all the Register calls. If it were built earlier, every
        /// registered key would still read 0, and the collection initializer's Add would throw on
        /// the repeated key, failing the whole type initializer. CF_INETURLA is left out for the
        /// same reason, since its ID equals CF_SHELLURL's. If two registrations returned 0, the
        /// same duplicate-key throw would occur.
        /// </summary>
        private static readonly Dictionary<short, string> m_formatStringMap = new Dictionary<short, string> {
            { CF_TEXT,						"CF_TEXT" },
            { CF_BITMAP,					"CF_BITMAP" },
            { CF_METAFILEPICT,				"CF_METAFILEPICT" },
            { CF_SYLK,						"CF_SYLK" },
            { CF_DIF,						"CF_DIF" },
            { CF_TIFF,						"CF_TIFF" },
            { CF_OEMTEXT,					"CF_OEMTEXT" },
            { CF_DIB,						"CF_DIB" },
            { CF_PALETTE,					"CF_PALETTE" },
            { CF_PENDATA,					"CF_PENDATA" },
            { CF_RIFF,						"CF_RIFF" },
            { CF_WAVE,						"CF_WAVE" },
            { CF_UNICODETEXT,				"CF_UNICODETEXT" },
            { CF_ENHMETAFILE,				"CF_ENHMETAFILE" },
            { CF_HDROP,						"CF_HDROP" },
            { CF_LOCALE,					"CF_LOCALE" },
            { CF_DIBV5,						"CF_DIBV5" },
            { CF_OWNERDISPLAY,				"CF_OWNERDISPLAY" },
            { CF_DSPTEXT,					"CF_DSPTEXT" },
            { CF_DSPBITMAP,					"CF_DSPBITMAP" },
            { CF_DSPMETAFILEPICT,			"CF_DSPMETAFILEPICT" },
            { CF_DSPENHMETAFILE,			"CF_DSPENHMETAFILE" },
            { CF_SHELLIDLIST,				"CF_SHELLIDLIST" },
            { CF_SHELLIDLISTOFFSET,			"CF_SHELLIDLISTOFFSET" },
            { CF_NETRESOURCES,				"CF_NETRESOURCES" },
            { CF_FILEDESCRIPTORA,			"CF_FILEDESCRIPTORA" },
            { CF_FILEDESCRIPTORW,			"CF_FILEDESCRIPTORW" },
            { CF_FILECONTENTS,				"CF_FILECONTENTS" },
            { CF_FILENAMEA,					"CF_FILENAMEA" },
            { CF_FILENAMEW,					"CF_FILENAMEW" },
            { CF_PRINTERGROUP,				"CF_PRINTERGROUP" },
            { CF_FILENAMEMAPA,				"CF_FILENAMEMAPA" },
            { CF_FILENAMEMAPW,				"CF_FILENAMEMAPW" },
            { CF_SHELLURL,					"CF_SHELLURL" },
            { CF_INETURLW,					"CF_INETURLW" },
            { CF_PREFERREDDROPEFFECT,		"CF_PREFERREDDROPEFFECT" },
            { CF_PERFORMEDDROPEFFECT,		"CF_PERFORMEDDROPEFFECT" },
            { CF_PASTESUCCEEDED,			"CF_PASTESUCCEEDED" },
            { CF_INDRAGLOOP,				"CF_INDRAGLOOP" },
            { CF_MOUNTEDVOLUME,				"CF_MOUNTEDVOLUME" },
            { CF_PERSISTEDDATAOBJECT,		"CF_PERSISTEDDATAOBJECT" },
            { CF_TARGETCLSID,				"CF_TARGETCLSID" },
            { CF_LOGICALPERFORMEDDROPEFFECT,"CF_LOGICALPERFORMEDDROPEFFECT" },
            { CF_AUTOPLAY_SHELLIDLISTS,		"CF_AUTOPLAY_SHELLIDLISTS" },
            { CF_UNTRUSTEDDRAGDROP,			"CF_UNTRUSTEDDRAGDROP" },
            { CF_FILE_ATTRIBUTES_ARRAY,		"CF_FILE_ATTRIBUTES_ARRAY" },
            { CF_INVOKECOMMAND_DROPPARAM,	"CF_INVOKECOMMAND_DROPPARAM" },
            { CF_SHELLDROPHANDLER,			"CF_SHELLDROPHANDLER" },
            { CF_DROPDESCRIPTION,			"CF_DROPDESCRIPTION" }
        };

        /// <summary>
        /// クリップボード形式を取得する。
        /// </summary>
        /// <param name="cfstr">クリップボード形式名</param>
        /// <returns>クリップボード形式</returns>
        public static short Register(string cfstr)
        {
            // RegisterClipboardFormat returns a uint, and registered IDs lie from 0xC000 upward,
            // past the positive half of short. The cast therefore turns them negative: 0xC123
            // becomes -16093.
            return (short)RegisterClipboardFormat(cfstr);
        }

        /// <summary>
        /// クリップボード形式名を取得する。
        /// </summary>
        /// <param name="cfFormat">クリップボード形式</param>
        /// <returns>クリップボード形式名</returns>
        public static string FormatString(int cfFormat)
        {
            // Narrowing to short matches how the keys were stored: a registered ID passed as the
            // int 0xC123 becomes -16093, the same key Register produced.
            if (m_formatStringMap.ContainsKey((short)cfFormat)) {
                return m_formatStringMap[(short)cfFormat];
            }
            // Not a known symbol, so Windows is asked for the format's registered name, with room
            // for 4096 characters.
            var buff = new System.Text.StringBuilder(4096);
            // GetClipboardFormatName returns the number of characters copied, and 0 when it has no
            // name for the ID, for example an unregistered number such as 200.
            if (GetClipboardFormatName(cfFormat, buff, buff.Capacity) == 0) {
                // Formats the 16-bit value in hex. A short prints with X as its four-digit two's
                // complement, so -16093 gives 0xC123 and 200 gives 0xC8.
                return String.Format("0x{0:X}", (short)cfFormat);
            }
            // The marshaler sets the builder's length from the null-terminated text Windows wrote,
            // so the result holds just the name.
            return buff.ToString();
        }
    }
}
