/*
 * Keeps startup settings sent by a server: localized links for license, help, purchase,
 * open-source notice, two free-account sign-ups and download, plus the latest version string and
 * an uptime in seconds. They come from Load, which reads and validates an encoded local file, or
 * from Download, which runs one BriveliaGetInitializationRequest and shares its result with every
 * caller queued meanwhile. Save writes the current settings back to that file and Remove deletes
 * it. The properties, ExistsNewVersion and Save read m_initializeInfoFile, which stays null until
 * a Load or Download succeeds, so they throw NullReferenceException before then.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Security.Cryptography;
using Lib;
using LibS3;
using System.Reflection;

namespace fennerix
{
    class InitializeInfo : StorageLogHelper
    {
        /// <summary>
        /// A pair of strings, one per language; current picks ja when the system language is Ja and
        /// en for any other setting. This nested name hides the enum fennerix.Language, which is
        /// why the getter names the enum in full.
        /// </summary>
        private class Language
        {
            public string ja;
            public string en;

            public string current
            {
                get
                {
                   return SystemInfos.Language() == fennerix.Language.Ja ? ja : en;
                }
            }

            public Language(string ja, string en)
            {
                this.ja = ja;
                this.en = en;
            }
        }

        private const string LOG = "init-info";
        private InitializeInfoFile m_initializeInfoFile = null;
        private BriveliaGetInitializationRequest m_downloadRequest = null;
        /// <summary>
        /// Callers waiting for the in-flight request, in the order they will be called; swapped for
        /// a fresh list each time a request finishes.
        /// </summary>
        private List<Action<StorageError, bool>> m_downloadCompletions = new List<Action<StorageError, bool>>();

        public string LicenseURL
        {
            get
            {
                return m_initializeInfoFile.license.current;
            }
        }

        public string HelpURL
        {
            get
            {
                return m_initializeInfoFile.help.current;
            }
        }

        public string PurchaseURL
        {
            get
            {
                return m_initializeInfoFile.purchase.current;
            }
        }

        public string OpensourceURL
        {
            get
            {
                return m_initializeInfoFile.opensource.current;
            }
        }

        public string BriveliaFreeAccountURL
        {
            get
            {
                return m_initializeInfoFile.entry.brivelia.current;
            }
        }

        public string ZalralinFreeAccountURL
        {
            get
            {
                return m_initializeInfoFile.entry.zalralin.current;
            }
        }

        public string DownloadURL
        {
            get
            {
                return m_initializeInfoFile.download.current;
            }
        }

        /// <summary>
        /// Taken from uptimeSeconds; a value loaded from file is limited to 0 through 3600, while a
        /// downloaded one is stored as received.
        /// </summary>
        public int FreeTrialinterval
        {
            get
            {
                return m_initializeInfoFile.uptimeSeconds;
            }
        }

        public string LastVersion
        {
            get
            {
                return m_initializeInfoFile.lastVersion;
            }
        }

        /// <summary>
        /// Compares the latest version with AssemblyVersion.Version plus AssemblyVersion.Build, and
        /// returns false when the latest version has fewer than three dot-separated fields or the
        /// running version fewer than two.
        /// </summary>
        public bool ExistsNewVersion()
        {
            string[] values1 = m_initializeInfoFile.lastVersion.Split(new char[] { '.' });
            string[] values2 = AssemblyVersion.Version.Split(new char[] { '.' });
            if (values1.Length < 3 || values2.Length < 2)
            {
                return false;
            }

            string ver11 = values1[0];
            string ver12 = values1[1];
            string ver13 = 4 <= values1.Length ? values1[2] : "0";
            string ver14 = values1[4 <= values1.Length ? 3 : 2];

            // The running version supplies major, minor and an optional patch that defaults to
            // "0"; its build comes from AssemblyVersion.Build instead.
            string ver21 = values2[0];
            string ver22 = values2[1];
            string ver23 = 3 <= values2.Length ? values2[2] : "0";
            string ver21b = AssemblyVersion.Build;

            // The first field that differs decides: greater in the latest version is an update,
            // smaller is not.
            if (string.Compare(ver21, ver11) != 0)
            {
                return string.Compare(ver21, ver11) < 0;
            }
            if (string.Compare(ver22, ver12) != 0)
            {
                return string.Compare(ver22, ver12) < 0;
            }
            if (string.Compare(ver23, ver13) != 0)
            {
                return string.Compare(ver23, ver13) < 0;
            }
            // Only a lower current build counts as an update; with all other fields equal, an
            // equal or higher build returns false.
            if (string.Compare(ver21b, ver14) < 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// On success replaces the in-memory settings with the file's and returns true; when the
        /// file is missing or fails validation, whatever settings were held before stay as they
        /// are.
        /// </summary>
        public bool Load()
        {
            InitializeInfoFile infoFile = LoadInitializeInfoFile();
            if(infoFile != null)
            {
                logger.I(LOG + ":" + "initialize info file");
                m_initializeInfoFile = infoFile;
                return true;
            }
            else
            {
                logger.I(LOG + ":" + "no initialize-info file");
            }
            return false;
        }

        public void Save()
        {
            SaveInitializeInfoFile(m_initializeInfoFile);
        }

        /// <summary>
        /// Only one request runs at a time: a call made while one is in flight just queues its
        /// completion, at the front when priority is set, and later receives the shared result.
        /// </summary>
        public void Download(bool priority, Action<StorageError, bool> completion)
        {
            if (m_downloadRequest != null)
            {
                if (priority)
                {
                    m_downloadCompletions.Insert(0, completion);
                }
                else
                {
                    m_downloadCompletions.Add(completion);
                }
                return;
            }

            BriveliaGetInitializationRequest request = new BriveliaGetInitializationRequest();
            request.Request((BriveliaRequest.Initialization initialize, StorageError storageError) =>
            {
                // The queue is taken and the state reset before any completion runs, so a
                // completion can call Download again and start a fresh request.
                List<Action<StorageError, bool>> completions = m_downloadCompletions;
                m_downloadRequest = null;
                m_downloadCompletions = new List<Action<StorageError, bool>>();

                // On error the previous settings are kept; on success they are replaced as a
                // whole. The server's fws entry fills the zalralin slot, and the win fields supply
                // the download link and the latest version.
                if (storageError == null)
                {
                    InitializeInfoFile initializeInfoFile = new InitializeInfoFile(
                        new Language(initialize.license.ja, initialize.license.en),
                        new Language(initialize.help.ja, initialize.help.en),
                        new Language(initialize.purchase.ja, initialize.purchase.en),
                        new Language(initialize.opensource.ja, initialize.opensource.en),
                        new InitializeInfoFile.Entry(
                            new Language(initialize.entry.brivelia.ja, initialize.entry.brivelia.en),
                            new Language(initialize.entry.fws.ja, initialize.entry.fws.en)),
                        new Language(initialize.fennerix_ver.win.ja, initialize.fennerix_ver.win.en),
                        initialize.fennerix_ver.win_ver,
                        initialize.uptimeSeconds
                        );
                    m_initializeInfoFile = initializeInfoFile;
                }
                // Every queued completion gets the same error; the bool is true only for the
                // first, which is the latest priority caller if any were queued, otherwise the
                // caller that started the request.
                for (int i = 0; i < completions.Count(); ++i)
                {
                    completions[i](storageError, i == 0);
                }
            });
            m_downloadRequest = request;
            m_downloadCompletions.Add(completion);
        }

        /// <summary>
        /// Only asks the request to cancel; m_downloadRequest and the queue are reset only inside
        /// the request's callback.
        /// </summary>
        public void CancelDownload()
        {
            if (m_downloadRequest != null)
            {
                m_downloadRequest.Cancel();
            }
        }

        /// <summary>
        /// Deletes the cache file and ignores any error; settings already in memory are left
        /// untouched.
        /// </summary>
        public void Remove()
        {
            try
            {
                File.Delete(InitializeInfoFilePath());
            }
            catch (Exception)
            {
            }
        }

        private class InitializeInfoFile
        {
            public Language license;
            public Language help;
            public Language purchase;
            public Language opensource;
            public struct Entry {
                public Language brivelia;
                public Language zalralin;
                public Entry(Language brivelia, Language zalralin)
                {
                    this.brivelia = brivelia;
                    this.zalralin = zalralin;
                }
            }
            public Entry entry;
            public Language download;
            public string lastVersion;
            public int uptimeSeconds;

            public InitializeInfoFile(Language license, Language help, Language purchase, Language opensource, Entry entry, Language download, string lastVersion, int uptimeSeconds)
            {
                this.license = license;
                this.help = help;
                this.purchase = purchase;
                this.opensource = opensource;
                this.entry = entry;
                this.download = download;
                this.lastVersion = lastVersion;
                this.uptimeSeconds = uptimeSeconds;
            }
        }
        private string InitializeInfoFilePath()
        {
            return Path.Append(SystemInfos.LicenseFileDirectory(), "initialize.dat");
        }
        
        private void SaveInitializeInfoFile(InitializeInfoFile initializeInfoFile)
        {
            // Builds 17 lines: the leading "0", fourteen link strings in ja/en pairs, the latest
            // version and the uptime seconds; LoadInitializeInfoFile expects exactly this order.
            List<string> values = new List<string>();

            values.Add("0"); // version 
            values.Add(initializeInfoFile.license.ja);
            values.Add(initializeInfoFile.license.en);
            values.Add(initializeInfoFile.help.ja);
            values.Add(initializeInfoFile.help.en);
            values.Add(initializeInfoFile.purchase.ja);
            values.Add(initializeInfoFile.purchase.en);
            values.Add(initializeInfoFile.opensource.ja);
            values.Add(initializeInfoFile.opensource.en);
            values.Add(initializeInfoFile.entry.brivelia.ja);
            values.Add(initializeInfoFile.entry.brivelia.en);
            values.Add(initializeInfoFile.entry.zalralin.ja);
            values.Add(initializeInfoFile.entry.zalralin.en);
            values.Add(initializeInfoFile.download.ja);
            values.Add(initializeInfoFile.download.en);
            values.Add(initializeInfoFile.lastVersion);
            values.Add(initializeInfoFile.uptimeSeconds.ToString());

            // Each line is encoded separately with a 16-bit value taken from Environment.TickCount
            // at that moment; the loader decodes without being given that value.
            values = values.Select(item => EncodeDecodePassword.Encode(item, (UInt16)(Environment.TickCount % 65536))).ToList();

            String initializeInfoFilePath = InitializeInfoFilePath();
            Lib.Data data = new Lib.Data(String.Join("\n", values));
            try
            {
                // FileMode.Create truncates an existing file; if writing fails, the partial file
                // is deleted and the exception is rethrown to the caller.
                using (FileStream fileStream = new FileStream(initializeInfoFilePath, FileMode.Create))
                {
                    fileStream.Write(data.Bytes, 0, data.Length);
                }
            }
            catch (Exception)
            {
                File.Delete(initializeInfoFilePath);
                throw;
            }
        }
        /// <summary>
        /// Returns null instead of throwing: a missing file, too few lines, a failed check or any
        /// exception all yield null.
        /// </summary>
        private InitializeInfoFile LoadInitializeInfoFile()
        {
            string initializeInfoFilePath = InitializeInfoFilePath();
            try
            {
                if (File.Exists(initializeInfoFilePath))
                {
                    Lib.Data data = null;
                    using (FileStream fileStream = new FileStream(initializeInfoFilePath, FileMode.Open))
                    {
                        // A single Read of at most 0x20000 bytes; content beyond that is not read.
                        byte[] buffer = new byte[0x20000];
                        int length = fileStream.Read(buffer, 0, buffer.Length);
                        data = new Lib.Data(buffer, 0, length);
                        string[] values = Encoding.UTF8.GetString(data.Bytes).Split(new char[] { '\n' });
                        // At least 17 newline-separated lines are needed and extra lines are
                        // ignored; a line that fails to decode becomes an empty string.
                        if (17 <= values.Length)
                        {
                            values = values.Select(item => EncodeDecodePassword.Decode(item)).Select(item => item == null ? "" : item).ToArray();
                            // i runs from 15 down to 2, so values[14] down to values[1] are
                            // checked, which are the fourteen link strings; the leading "0" and
                            // the latest version are not checked.
                            for (int i = 16 - 1; 2 <= i; --i)
                            {
                                if (!LibS3.S3URL.IsValid(values[i - 1]))
                                {
                                    return null;
                                }
                            }
                            int test;
                            // The uptime must parse as an integer from 0 to 3600 inclusive,
                            // otherwise the whole file is rejected.
                            if(!int.TryParse(values[16], out test) || test < 0 || 3600 < test)
                            {
                                return null;
                            }
                            // Indexes are offset by one to skip the leading field, so values[1] is
                            // license.ja and values[15] is the latest version.
                            return new InitializeInfoFile(
                                new Language(values[0 + 1], values[1 + 1]),
                                new Language(values[2 + 1], values[3 + 1]),
                                new Language(values[4 + 1], values[5 + 1]),
                                new Language(values[6 + 1], values[7 + 1]),
                                new InitializeInfoFile.Entry(
                                    new Language(values[8 + 1], values[9 + 1]),
                                    new Language(values[10 + 1], values[11 + 1])),
                                new Language(values[12 + 1], values[13 + 1]),
                                values[14 + 1],
                                test);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return null;
        }
    }
}
