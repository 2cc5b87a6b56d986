/*
 * Represents one Amazon S3 storage account whose settings are kept in a string dictionary. One
 * constructor builds defaults for a new ID; the other constructor and Copy read a saved config,
 * and ToConfig writes the same keys back, so the two round-trip. CanLoad checks the type key so a
 * loader can pick this class for a config. Open decodes the stored secret key, builds an
 * AmazonS3StorageRootItem signed with V4, and hands it to the completion only after its Initialize
 * succeeds.
 */
using System;
using System.Collections.Generic;

namespace fennerix
{
    internal class AmazonS3Account : Account
    {
        private static string ACCOUNT_TYPE              = "amazons3";
        private static string CONFIG_ENDPOINT_KEY       = "endpoint";
        private static string CONFIG_ISSECURE_KEY       = "issecure";
        private static string CONFIG_ACCESSKEYID_KEY    = "accesskey";
        private static string CONFIG_ENCODED_SECRETACCESSKEY_KEY    = "secretaccesskey";
        /// <summary>
        /// Matches only the exact type string "amazons3"; the Dictionary indexer throws
        /// KeyNotFoundException if the type key is absent.
        /// </summary>
        public static bool CanLoad(Dictionary<string, string> config){
            return (config[Config.ACCOUNT_TYPE_KEY] == ACCOUNT_TYPE);
        }
        public AmazonS3Account(string id){
            m_id = id;
            m_initialPath = "";
            AccountName = "";
            // Runs after m_id is assigned, so the account passed in already carries its ID.
            EncodedPassCode = AccountPassCode.EncodedEmptyPassCode(this);
            EndPoint = "";
            IsSecure = true;
            AccessKeyID = "";
            EncodedSecretAccessKey = "";
        }
        public AmazonS3Account(Dictionary<string, string> config){
            m_id = config[Config.ACCOUNT_ID_KEY];
            // Copy sets every field except the ID, which is why m_id is read from the config
            // first.
            Copy(config);
        }
        public string          ID{
            get{
                return m_id;
            }
        }
        public string          Name {
            get{
                return StringManager.Instance.Get(StringID.amazonS3AccountName);
            }
        }
        public string          Description{
            get{
                // Falls back to the access key ID when no account name is set, e.g. name "" and
                // key "abc" shows "abc".
                return (AccountName.Length != 0) ? AccountName : AccessKeyID;
            }
        }
        public ImageSet       Image {
            get{
                return ImageManager.Instance.Get(ImageID.AmazonS3);
            }
        }
        public string          InitialPath{
            get{
                return m_initialPath;
            }
            set{
                m_initialPath = value;
            }
        }
        public string          PassCode{
            get{
                return EncodedPassCode;
            }
        }
        public bool IsPayedAccount{
            get{
                return false;
            }
        }
        public FreeTrialRestrict HasFreeTrialRestrict{
            get{
                return FreeTrialRestrict.none;
            }
        }
        public void  Copy(Account from){
            // Goes through the other account's config dictionary, so this account keeps its own ID
            // and only its settings are replaced.
            Copy(from.ToConfig());
        }
        public Dictionary<string, string> ToConfig(){
            return new Dictionary<string, string>(){
                {Config.ACCOUNT_TYPE_KEY, ACCOUNT_TYPE},
                {Config.ACCOUNT_ID_KEY, m_id},
                {Config.ACCOUNT_NAME_KEY, AccountName},
                {Config.ACCOUNT_INITIAL_PATH_KEY, InitialPath},
                {Config.ACCOUNT_PASS_CODE_KEY, EncodedPassCode},
                {CONFIG_ENDPOINT_KEY, EndPoint},
                {CONFIG_ISSECURE_KEY, IsSecure ? "true" : "false"},
                {CONFIG_ACCESSKEYID_KEY, AccessKeyID},
                {CONFIG_ENCODED_SECRETACCESSKEY_KEY, EncodedSecretAccessKey},
            };
        }
        public AccountEditControl  CreateEditControl(AccountEditControlAccessor accessor){
            return new AmazonS3AccountEditControl(accessor, this);
        }
        public void    Activate(){
        }
        public void    Deactivate(){
        }
        public void    Updated(){
        }
        public void    PrepareRemove(){
        }
        public void    Open(bool forinternal, Action<StorageItem, StorageError> completion){
            // A null result from decoding becomes an empty secret, and the signature version is
            // always V4 for this account type.
            var root = new AmazonS3StorageRootItem(ID, false, StorageCapability.Empty, AccessKeyID, EncodeDecodePassword.Decode(EncodedSecretAccessKey) ?? "", EndPoint, IsSecure, LibS3.SignVersion.V4);
            root.Initialize((storageError) => {
                // On success the caller gets the root item and a null error; on failure it gets a
                // null item together with the error.
                completion(storageError == null ? root : null, storageError);
            });
        }
        public void    Closed(StorageItem storageItem){
        }
        
        /// <summary>
        /// The ?? fallbacks cover only keys that are present with null values; an absent key makes
        /// the indexer throw KeyNotFoundException.
        /// </summary>
        private void Copy(Dictionary<string, string> config){
            AccountName = (config[Config.ACCOUNT_NAME_KEY] ?? "");
            InitialPath = (config[Config.ACCOUNT_INITIAL_PATH_KEY] ?? "");
            EncodedPassCode = (config[Config.ACCOUNT_PASS_CODE_KEY] ?? "");
            EndPoint = (config[CONFIG_ENDPOINT_KEY] ?? "");
            // Only the exact text "true" gives true, so a stored "false" or "True" both turn
            // secure connections off.
            IsSecure = ((config[CONFIG_ISSECURE_KEY] ?? "true") == "true");
            AccessKeyID = (config[CONFIG_ACCESSKEYID_KEY] ?? "");
            EncodedSecretAccessKey = (config[CONFIG_ENCODED_SECRETACCESSKEY_KEY] ?? "");
        }
        
        public string AccountName;
        public string EncodedPassCode;
        public string EndPoint;
        public bool IsSecure;
        public string AccessKeyID;
        public string EncodedSecretAccessKey;
        private string m_id;
        private string m_initialPath;
    }
}
