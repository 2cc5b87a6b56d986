/*
 * Loads and saves the program settings as config.xml in the application data directory. Load reads
 * each account as a dictionary of element name to text, then the language and log level. Any
 * failure gives a fresh default Config. Save writes the same shape back, with account keys in
 * sorted order. Remove deletes the file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml;
using Microsoft.Win32;

namespace fennerix {

    internal class Config {
        /// <summary>
        /// These hold the same strings as Constants.CONFIG_ACCOUNT_*_KEY. They are static but not
        /// readonly.
        /// </summary>
        public static string ACCOUNT_ID_KEY = "accountid";
        public static string ACCOUNT_TYPE_KEY = "accounttype";
        public static string ACCOUNT_NAME_KEY = "accountname";
        public static string ACCOUNT_INITIAL_PATH_KEY = "initialpath";
        public static string ACCOUNT_PASS_CODE_KEY = "passcode";

        /// <summary>
        /// Each dictionary is one account. Its keys come from whatever child elements were in the
        /// file, so the set of keys is not fixed.
        /// </summary>
        public List<Dictionary<string, string>> Accounts = new List<Dictionary<string, string>>();
        public Language Language;
        /// <summary>
        /// Information stays when the file is missing or holds an unrecognized loglevel.
        /// </summary>
        public Logger.LogLevel LogLevel = Logger.LogLevel.Information;

        public static Config Load() {
            var config = new Config();

            try {
                var path = ConfigPath();

                if (File.Exists(path)) {
                    var document = new XmlDocument();
                    document.Load(path);

                    // Without a root "config" element, every field keeps its default and Language
                    // stays at the enum's default value.
                    var node = document.SelectSingleNode("config");
                    if (node != null) {
                        var accountNodes = node.SelectNodes("accounts/account");
                        if (accountNodes != null) {
                            foreach (XmlNode accountNode in accountNodes) {
                                var account = new Dictionary<string, string>();
                                foreach (XmlNode account_key_node in accountNode.ChildNodes) {
                                    // If an account repeats a child element name, the last one
                                    // overwrites the earlier ones.
                                    account[account_key_node.Name] = (account_key_node.InnerText ?? "");
                                }
                                config.Accounts.Add(account);
                            }
                        }

                        // GetString returns "" for a missing element, so an absent or unknown
                        // language falls to System.
                        var language = GetString(node, Constants.CONFIG_LANGUAGE_KEY);
                        if (language == Language.En.StringValue()) {
                            config.Language = Language.En;
                        } else if (language == Language.Ja.StringValue()) {
                            config.Language = Language.Ja;
                        } else {
                            config.Language = Language.System;
                        }

                        // A value that matches none of these names leaves LogLevel at Information.
                        var log_level = GetString(node, Constants.CONFIG_LOG_LEVEL);
                        if (log_level == Logger.LogLevel.Error.StringValue()) {
                            config.LogLevel = Logger.LogLevel.Error;
                        } else if (log_level == Logger.LogLevel.Warning.StringValue()) {
                            config.LogLevel = Logger.LogLevel.Warning;
                        } else if (log_level == Logger.LogLevel.Notice.StringValue()) {
                            config.LogLevel = Logger.LogLevel.Notice;
                        } else if (log_level == Logger.LogLevel.Information.StringValue()) {
                            config.LogLevel = Logger.LogLevel.Information;
                        } else if (log_level == Logger.LogLevel.Debug.StringValue()) {
                            config.LogLevel = Logger.LogLevel.Debug;
                        } else if (log_level == Logger.LogLevel.Trace.StringValue()) {
                            config.LogLevel = Logger.LogLevel.Trace;
                        }
                    }
                }
            } catch (Exception e) {
                // Malformed XML or an I/O error throws away the partly filled object, and the
                // defaults are returned instead.
                Trace.WriteLine(e);
                // don't show message for user

                config = new Config();
            }

            return config;
        }

        /// <summary>
        /// The whole file is rebuilt and overwritten. Unlike Load, exceptions here reach the
        /// caller.
        /// </summary>
        public void Save() {
            var document = new XmlDocument();
            document.AppendChild(document.CreateXmlDeclaration("1.0", "UTF-8", null));

            var node = document.CreateNode(XmlNodeType.Element, "config", null);
            document.AppendChild(node);

            var accountsNode = document.CreateNode(XmlNodeType.Element, "accounts", null);
            foreach (Dictionary<string, string> account in Accounts) {
                var accountNode = document.CreateNode(XmlNodeType.Element, "account", null);

                List<string> keys = account.Keys.ToList();
                // Sorting keeps the element order stable between saves. For example, keys
                // {passcode, accountid} are written as accountid, then passcode.
                keys.Sort();
                foreach (var key in keys) {
                    AppendChild(accountNode, key, account[key]);
                }

                accountsNode.AppendChild(accountNode);
            }
            node.AppendChild(accountsNode);

            // Load maps any value other than the En or Ja strings back to System.
            AppendChild(node, Constants.CONFIG_LANGUAGE_KEY, Language.StringValue());
            AppendChild(node, Constants.CONFIG_LOG_LEVEL, LogLevel.StringValue());

            document.Save(ConfigPath());
        }

        public static void Remove() {
            try {
                // Errors such as a locked file or a missing directory are ignored, so the file may
                // remain.
                File.Delete(ConfigPath());
            } catch (Exception) {
                // 何度も消そうとしても例外は発生しない
            }
        }

        private void AppendChild(XmlNode node, string key, string value) {
            // The key becomes an element name, so it must be a valid XML name or CreateElement
            // throws.
            var child = node.OwnerDocument.CreateElement(key);
            child.InnerText = value;
            node.AppendChild(child);
        }

        private static string GetString(XmlNode node, string key) {
            var childNode = node.SelectSingleNode(key);
            // A missing element gives "" rather than null, which the callers' string comparisons
            // depend on.
            return childNode?.InnerText ?? "";
        }
        private static string ConfigPath() {
            return SystemInfos.ApplicationDataDirectory().Append("config.xml");
        }
    }

}
