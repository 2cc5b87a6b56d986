/*
 * Represents an account for a storage service that speaks the S3 protocol at a user-given
 * endpoint. It is stored as a string dictionary like the Amazon S3 account, but it keeps a
 * signature version setting instead of a secure flag. Loading from a config and Copy parse the
 * saved keys, ToConfig writes them back, and Open turns the settings into an
 * AmazonS3StorageRootItem. Whether the connection is secure is not stored; Open derives it from
 * the endpoint URL each time.
 */
using System;
using System.Collections.Generic;

namespace fennerix
{
    internal class AmazonS3CompatibleAccount : Account
    {
        private static string ACCOUNT_TYPE              = "amazons3compatible";
        private static string CONFIG_ENDPOINT_KEY       = "endpoint";
        private static string CONFIG_SIGNVERSION_KEY    = "signatureversion";
        private static string CONFIG_ACCESSKEYID_KEY    = "accesskey";
        private static string CONFIG_ENCODED_SECRETACCESSKEY_KEY    = "secretaccesskey";
        public  static bool CanLoad(Dictionary<string, string> config){
            // Compares against "amazons3compatible", so configs of the plain Amazon S3 type are
            // not claimed here, even though several of their keys share names.
            return (config[Config.ACCOUNT_TYPE_KEY] == ACCOUNT_TYPE);
        }
        public  AmazonS3CompatibleAccount(string id){
            m_id = id;
            m_initialPath = "";
            AccountName = "";
            EncodedPassCode = AccountPassCode.EncodedEmptyPassCode(this);
            SignatureVersion = 4;
            EndPoint = "";
            AccessKey = "";
            EncodedSecretAccessKey = "";
        }
        public  AmazonS3CompatibleAccount(Dictionary<string, string> config){
            m_id = config[Config.ACCOUNT_ID_KEY];
            Copy(config);
        }
        public  string      ID{
            get{
                return m_id;
            }
        }
        public  string              Name {
            get{
                return StringManager.Instance.Get(StringID.amazonS3CompatibleAccountName);
            }
        }
        public  string              Description{
            get{
                // Shows the access key when no account name is set.
                return (AccountName.Length != 0) ? AccountName : AccessKey;
            }
        }
        public  ImageSet            Image {
            get{
                return ImageManager.Instance.Get(ImageID.AmazonS3Compatible);
            }
        }
        public  string      InitialPath{
            get{
                return m_initialPath;
            }
            set{
                m_initialPath = value;
            }
        }
        public  string      PassCode{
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
        public  void                Copy(Account from){
            // Round-trips through the source account's config, which leaves this account's ID
            // unchanged.
            Copy(from.ToConfig());
        }
        public  Dictionary<string, string>  ToConfig(){
            // The signature version is written as text, "4" or "2" for the values Copy produces.
            return new Dictionary<string, string>(){
                {Config.ACCOUNT_TYPE_KEY, ACCOUNT_TYPE},
                {Config.ACCOUNT_ID_KEY, m_id},
                {Config.ACCOUNT_NAME_KEY, AccountName},
                {Config.ACCOUNT_INITIAL_PATH_KEY, InitialPath},
                {Config.ACCOUNT_PASS_CODE_KEY, EncodedPassCode},
                {CONFIG_ENDPOINT_KEY, EndPoint},
                {CONFIG_SIGNVERSION_KEY, string.Format("{0}", SignatureVersion)},
                {CONFIG_ACCESSKEYID_KEY, AccessKey},
                {CONFIG_ENCODED_SECRETACCESSKEY_KEY, EncodedSecretAccessKey},
            };
        }
        public  AccountEditControl  CreateEditControl(AccountEditControlAccessor accessor){
            return new AmazonS3CompatibleAccountEditControl(accessor, this);
        }
        
        public  void    Activate(){
        }
        public  void    Deactivate(){
        }
        public  void    Updated(){
        }
        public  void    PrepareRemove(){
        }
        public  void    Open(bool forinternal, Action<StorageItem, StorageError> completion){
            var isSecure = LibS3.S3URL.IsValid(EndPoint) ? (new LibS3.S3URL(EndPoint).Scheme == "https") : true;
            // Any version other than 4 signs with V2.
            var signVersion = (SignatureVersion == 4) ? LibS3.SignVersion.V4 : LibS3.SignVersion.V2;
            // Differs from the Amazon S3 account by passing true as the second argument and by
            // using the derived security and signature settings; a null decoded secret becomes
            // empty.
            var root = new AmazonS3StorageRootItem(ID, true, StorageCapability.Empty, AccessKey, EncodeDecodePassword.Decode(EncodedSecretAccessKey) ?? "", EndPoint, isSecure, signVersion);
            root.Initialize((storageError) => {
                // The root item reaches the caller only when Initialize reports no error;
                // otherwise the caller gets null and the error.
                completion(storageError == null ? root : null, storageError);
            });
        }
        public  void    Closed(StorageItem storageItem){
        }
        
        /// <summary>
        /// As in the Amazon S3 account, ?? covers only null values; an absent key throws from the
        /// indexer.
        /// </summary>
        private void Copy(Dictionary<string, string> config){
            AccountName = (config[Config.ACCOUNT_NAME_KEY] ?? "");
            InitialPath = (config[Config.ACCOUNT_INITIAL_PATH_KEY] ?? "");
            EncodedPassCode = (config[Config.ACCOUNT_PASS_CODE_KEY] ?? "");
            // Anything other than the exact text "4" becomes 2, e.g. "3" or "v4" loads as version
            // 2.
            SignatureVersion = ((config[CONFIG_SIGNVERSION_KEY] ?? "4") == "4") ? 4 : 2;
            EndPoint = (config[CONFIG_ENDPOINT_KEY] ?? "");
            AccessKey = (config[CONFIG_ACCESSKEYID_KEY] ?? "");
            EncodedSecretAccessKey = (config[CONFIG_ENCODED_SECRETACCESSKEY_KEY] ?? "");
        }
        
        public      string      AccountName;
        public      string      EncodedPassCode;
        public      string      EndPoint;
        public      int         SignatureVersion;
        public      string      AccessKey;
        public      string      EncodedSecretAccessKey;
        private     string      m_id;
        private     string      m_initialPath;
    }
}
