/*
 * Returns localized strings from one shared instance that holds a table for each language. Each
 * string is looked up by the name of a StringID member, and optional text substitutions are then
 * applied. Error codes go through the same lookup in the current language.
 */
using System;
using System.Collections.Generic;

using fennerix.StorageErrorNS;

namespace fennerix
{
    internal class StringManager
    {
        /// <summary>
        /// Both tables are built when the instance is constructed, which happens when the static
        /// field below is initialized.
        /// </summary>
        private Dictionary<Language, SortedDictionary<string, string>> m_languageMap = new Dictionary<Language, SortedDictionary<string, string>>()
        {
            { Language.Ja, Strings_ja.build() },
            { Language.En, Strings_en.build() },
        };

        private static StringManager m_instance = new StringManager();

        public static StringManager Instance { get { return m_instance; } }

        /// <summary>
        /// Reads the language from SystemInfos.Language() on every call.
        /// </summary>
        public string Get(StringID id, SortedDictionary<string, string> replaces = null)
        {
            return this.Get(SystemInfos.Language(), id, replaces);
        }

        /// <summary>
        /// StringID.empty yields an empty string; any other id missing from the table for that
        /// language throws KeyNotFoundException.
        /// </summary>
        public string Get(Language language, StringID id, SortedDictionary<string, string> replaces = null)
        {
            if(id == StringID.empty) {
                return "";
            }

            // The key is the member name, so StringID.errorMessageCanceled looks up
            // "errorMessageCanceled".
            var str = m_languageMap[language][id.ToString("G")];

            if(replaces != null)
            {
                // Substitutions run in sorted key order, each on the previous result, so text
                // inserted for one key can be replaced by a later key.
                foreach(var key in replaces.Keys)
                {
                    str = str.Replace(key, replaces[key]);
                }
            }

            return str;
        }

        /// <summary>
        /// Maps an error code to its message; Success yields null, and an unlisted code throws
        /// ArgumentException.
        /// </summary>
        public string Get(Code code)
        {
            switch (code)
            {
                case Code.Success:
                    return null;
                case Code.Canceled:
                    return Get(StringID.errorMessageCanceled);
                case Code.LoginFailed:
                    return Get(StringID.errorMessageLoginFailed);
                // An invalid session shows the same message as a failed login.
                case Code.InvalidSession:
                    return Get(StringID.errorMessageLoginFailed);
                case Code.QuotaExceeded:
                    return Get(StringID.errorMessageQuotaExceeded);
                case Code.NetworkError:
                    return Get(StringID.errorMessageNetworkError);
                case Code.FileCreationError:
                    return Get(StringID.errorMessageFileCreateionError);
                case Code.InvalidPath:
                    return Get(StringID.errorMessageInvalidPath);
                case Code.FileOrFolderRemoved:
                    return Get(StringID.errorMessageFileOrFolderRemoved);
                case Code.DuplicateNewName:
                    return Get(StringID.errorMessageDuplicateNewName);
            }

            throw new ArgumentException();
        }
    }
}
