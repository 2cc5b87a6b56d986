/*
 * Stores the settings of one S3-style storage account and turns them into an opened storage root.
 * The config dictionary is the single format for these settings. The dictionary constructor and
 * Copy(Account) both feed Copy(Dictionary), which reads the same keys that ToConfig writes, so a
 * new setting must be added to both. Open decodes the stored secret, builds a root item on the end
 * point and hands it to the caller only after its asynchronous initialization succeeds. The
 * creator class builds the same edit control without an account.
 */
using System;
using System.Collections.Generic;

namespace fennerix
{
	class ZalralinAccount : Account
	{

		public string AccountName;
		public string EncodedPassCode;

		public string AccessKey;
		public string EncodedSecretAccessKey;

		static string ACCOUNT_TYPE = "zalralin";
		// FENNERIX_ZALRALIN_ENDPOINT may name another end point; a full URL such as
		// "http://127.0.0.1:80" also sets the scheme and port.
		readonly string ZALRALIN_END_POINT = Environment.GetEnvironmentVariable("FENNERIX_ZALRALIN_ENDPOINT") ?? "s3.zalralin.com";

		private static string CONFIG_ACCESSKEYID_KEY = "accesskey";
		private static string CONFIG_ENCODED_SECRETACCESSKEY_KEY = "secretaccesskey";

		private string m_id;
		private string m_initialPath;

		public ZalralinAccount(string id)
		{
			this.m_id = id;
			this.m_initialPath = "";
			this.AccountName = "";
			this.EncodedPassCode = AccountPassCode.EncodedEmptyPassCode(this);

			this.AccessKey = "";
			this.EncodedSecretAccessKey = "";
		}

		public ZalralinAccount(Dictionary<string, string> config)
		{
			// The ID is read here, before Copy runs, because Copy never sets m_id.
			this.m_id = config[Config.ACCOUNT_ID_KEY];

			Copy(config);
		}

		public static bool CanLoad(Dictionary<string, string> config)
		{
			// Indexing throws KeyNotFoundException when the type key is absent, so any config
			// checked here must carry that key.
			return config[Config.ACCOUNT_TYPE_KEY] == ZalralinAccount.ACCOUNT_TYPE;
		}

	
		#region Account members

		public string ID
		{
			get
			{
				return m_id;
			}
		}
		public string Name
		{
			get
			{
				return StringManager.Instance.Get(StringID.zalralinAccountName);
			}
		}
		public string Description
		{
			get
			{
				// Falls back to the access key when no name is set. For example, an empty
				// AccountName with AccessKey "AK1" gives "AK1".
				if (this.AccountName.Length > 0)
					return this.AccountName;
				return AccessKey;
			}
		}
		public ImageSet Image
		{
			get { return ImageManager.Instance.Get(ImageID.Zalralin); }
		}

		public string InitialPath
		{
			get { return this.m_initialPath; }
			set { this.m_initialPath = value; }
		}

		public string PassCode
		{
			get
			{
				return this.EncodedPassCode;
			}
		}

		public bool IsPayedAccount
		{
			get
			{
				return false;
			}
		}

		public FreeTrialRestrict HasFreeTrialRestrict
		{
			get { return FreeTrialRestrict.none; }
		}

		public void Copy(Account from)
		{
			// Goes through the other account's config, so only the keys read by Copy(Dictionary)
			// are taken, and this account keeps its own ID.
			Copy(from.ToConfig());
		}
		public Dictionary<string, string> ToConfig()
		{
			return new Dictionary<string, string>
			{
				{ Config.ACCOUNT_TYPE_KEY , ZalralinAccount.ACCOUNT_TYPE },
				{ Config.ACCOUNT_ID_KEY, this.ID },
				{ Config.ACCOUNT_NAME_KEY, this.AccountName },
				{ Config.ACCOUNT_INITIAL_PATH_KEY, this.InitialPath },
				{ Config.ACCOUNT_PASS_CODE_KEY, this.EncodedPassCode },
				{ ZalralinAccount.CONFIG_ACCESSKEYID_KEY, this.AccessKey },
				{ ZalralinAccount.CONFIG_ENCODED_SECRETACCESSKEY_KEY, this.EncodedSecretAccessKey },
			};
		}

		public AccountEditControl CreateEditControl(AccountEditControlAccessor accessor)
		{
			return new ZalralinAccountEditControl(accessor, this);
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
			// A null result from decoding the secret becomes an empty string before it reaches the
			// root item.
			AmazonS3StorageRootItem ret = new AmazonS3StorageRootItem(ID, true, StorageCapability.Empty, AccessKey, EncodeDecodePassword.Decode(EncodedSecretAccessKey) ?? "", ZALRALIN_END_POINT, true, LibS3.SignVersion.V4);

			ret.Initialize
				(
					delegate(StorageError storageError) {
						// The caller gets either the root item with a null error or a null item
						// with the error, never both.
						completion(storageError != null ? null : ret, storageError);
					}
				)
			;
		}
		public void Closed(StorageItem storageItem)
		{
		}
		#endregion

		private void Copy(Dictionary<string, string> config)
		{
			// The ?? only covers keys present with null values. A missing key throws
			// KeyNotFoundException, so the config must hold all five keys read here.
			this.AccountName = config[Config.ACCOUNT_NAME_KEY] ?? "";
			this.InitialPath = config[Config.ACCOUNT_INITIAL_PATH_KEY] ?? "";
			this.EncodedPassCode = config[Config.ACCOUNT_PASS_CODE_KEY] ?? "";

			this.AccessKey = config[CONFIG_ACCESSKEYID_KEY] ?? "";
			this.EncodedSecretAccessKey = config[CONFIG_ENCODED_SECRETACCESSKEY_KEY] ?? "";

		}
	}

	class ZalralinAccountCreator : AccountCreator
	{
		#region AccountCreator members

		public string Name
		{
			get
			{
				return StringManager.Instance.Get(StringID.zalralinAccountName);
			}
		}
		public string Description
		{
			get
			{
				return "";
			}
		}
		public ImageSet Image
		{
			get { return ImageManager.Instance.Get(ImageID.Zalralin); }
		}

		public AccountEditControl CreateEditControl(AccountEditControlAccessor accessor)
		{
			// Unlike the account's own CreateEditControl, this passes no account to the control.
			return new ZalralinAccountEditControl(accessor, null);
		}
		#endregion
	}

}
