/*
 * Stores the settings of a Brivelia account and converts them to and from a string dictionary
 * config. ToConfig writes every field under fixed keys, and the private Copy reads the same keys
 * back. Both the config constructor and Copy(Account) go through that dictionary. Open logs in
 * with the user ID and decoded password, then builds an S3 storage root from the credentials and
 * end point the log-in returns. It hands that root to the caller once it has initialized; the
 * lifecycle hooks do nothing for this account type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace fennerix
{
    class BriveliaAccount : Account
    {
        /// <summary>
        /// The value stored under the shared type key; CanLoad compares against it and ToConfig
        /// writes it.
        /// </summary>
        static string ACCOUNT_TYPE = "brivelia";
        /// <summary>
        /// Key names written by ToConfig and read back by Copy; renaming one stops configs saved
        /// earlier from loading, because Copy needs every key present.
        /// </summary>
        static string CONFIG_AUTO_LOGIN = "autologin";
        static string CONFIG_USER_ID = "accesskey";
        static string CONFIG_ENCODED_PASSWORD = "secretaccesskey";
        public string AccountName;
        private string m_id;
        private string m_initialPath;
        public string EncodedPassCode;

        public bool AutoLogin;
        public string UserID;
        public string EncodedPassword;

        public BriveliaAccount(string id)
        {
            m_id = id;
            m_initialPath = "";

            AccountName = "";
            EncodedPassCode = AccountPassCode.EncodedEmptyPassCode(this);

            AutoLogin = true;
            UserID = "";
            EncodedPassword = "";
        }

        public BriveliaAccount(Dictionary<string, string> config)
        {
            // The ID is read here because Copy never sets it; Copy then fills in every other
            // field.
            m_id = config[Config.ACCOUNT_ID_KEY];
            Copy(config);
        }

        static public bool CanLoad(Dictionary<string, string> config)
        {
            // Throws if the config has no type key; only an exact match with "brivelia" selects
            // this account class.
            return config[Config.ACCOUNT_TYPE_KEY] == ACCOUNT_TYPE;
        }

        // --- Account ---
        public string ID { get { return m_id; } }

        public string Name { get { return StringManager.Instance.Get(StringID.briveliaAccountName); } }

        public string Description
        {
            get
            {
                // Falls back to the user ID when no account name is set, e.g. name "" and user ID
                // "abc" gives "abc".
                if(AccountName.Length != 0)
                {
                    return AccountName;
                }
                return UserID;
            }
        }

        public ImageSet Image { get { return ImageManager.Instance.Get(ImageID.Brivelia); } }

        public string InitialPath
        {
            get { return m_initialPath; }
            set { m_initialPath = value; }
        }

        public string PassCode { get { return EncodedPassCode; } }

        public bool IsPayedAccount { get { return false; } }

        public FreeTrialRestrict HasFreeTrialRestrict { get { return FreeTrialRestrict.none; } }

        /// <summary>
        /// Goes through the other account's ToConfig, so that config must hold every key the
        /// private Copy reads; m_id is left unchanged.
        /// </summary>
        public void Copy(Account from)
        {
            Copy(from.ToConfig());
        }

        public Dictionary<string, string> ToConfig()
        {
            Dictionary<string, string> ret = new Dictionary<string, string>();
            ret[Config.ACCOUNT_TYPE_KEY] = ACCOUNT_TYPE;
            ret[Config.ACCOUNT_ID_KEY] = m_id;
            ret[Config.ACCOUNT_NAME_KEY] = AccountName;
            ret[Config.ACCOUNT_INITIAL_PATH_KEY] = InitialPath;
            ret[Config.ACCOUNT_PASS_CODE_KEY] = EncodedPassCode;

            // Stored as "1" or "0"; Copy turns only "1" back into true.
            ret[CONFIG_AUTO_LOGIN] = AutoLogin ? "1" : "0";
            ret[CONFIG_USER_ID] = UserID;
            ret[CONFIG_ENCODED_PASSWORD] = EncodedPassword;

            return ret;
        }

        public AccountEditControl CreateEditControl(AccountEditControlAccessor accessor)
        {
            return new BriveliaAccountEditControl(accessor, this);
        }

        public void Activate()
        {
        }

        public void Deactivate()
        {
        }

        public void Updated()
        {
        }

        public void PrepareRemove()
        {
        }

        public void Open(bool forinternal, Action<StorageItem, StorageError> completion)
        {
            // Logs in first, then opens the storage with the S3 credentials and end point the
            // log-in returns. A failed log-in or bucket list reaches the caller as an error with
            // no item.
            var request = new BriveliaLoginRequest();
            // The password stays encoded in the account and is decoded only here; a null result
            // from Decode is sent as an empty password.
            request.Request(UserID, EncodeDecodePassword.Decode(EncodedPassword) ?? "", (user, storageError) =>
            {
                if (storageError != null)
                {
                    completion(null, storageError);
                    return;
                }
                var root = new AmazonS3StorageRootItem(ID, true, StorageCapability.Empty, user.aws_access_key_id, user.aws_secret_access_key, user.aws_endpoint, true, LibS3.SignVersion.V4);
                // The caller receives the root only when Initialize reports no error; otherwise it
                // gets null along with the error.
                root.Initialize(error => completion(error != null ? null : root, error));
            });
        }

        public void Closed(StorageItem storageItem)
        {
        }

        /// <summary>
        /// Reads through the indexer, so a missing key throws KeyNotFoundException, while a key
        /// whose value is null becomes an empty string.
        /// </summary>
        private void Copy(Dictionary<string, string> config)
        {
            AccountName = config[Config.ACCOUNT_NAME_KEY] ?? "";
            InitialPath = config[Config.ACCOUNT_INITIAL_PATH_KEY] ?? "";
            EncodedPassCode = config[Config.ACCOUNT_PASS_CODE_KEY] ?? "";

            AutoLogin = (config[CONFIG_AUTO_LOGIN] ?? "") == "1";
            UserID = config[CONFIG_USER_ID] ?? "";
            EncodedPassword = config[CONFIG_ENCODED_PASSWORD] ?? "";
        }
    }
}
