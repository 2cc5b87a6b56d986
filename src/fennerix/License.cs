using System;
using System.IO;

namespace fennerix
{
	/// <summary>
	/// The licence key, kept encoded in the licence folder. State is Licensed only after the
	/// licence server has accepted the key: Check asks it for a stored key at start, and the
	/// licence form stores a key only after the server accepted it. Otherwise the state stays Free
	/// and the free trial applies.
	/// </summary>
	internal class License : StorageLogHelper
	{
		private LicenseState m_state = LicenseState.Free;
		private BriveliaAuthLicenseCodeRequest m_checkRequest = null;

		public LicenseListener Listener { get; set; }

		public LicenseState State
		{
			get { return m_state; }
		}

		/// <summary>
		/// The stored key with all but its last four characters replaced by '*'.
		/// </summary>
		public string MaskedLicenseKey
		{
			get
			{
				var key = LoadLicenseKey() ?? "";
				var shown = Math.Min(4, key.Length);
				return new string('*', key.Length - shown) + key.Substring(key.Length - shown);
			}
		}

		public void Check()
		{
			var key = LoadLicenseKey();
			if (key == null || m_checkRequest != null)
			{
				return;
			}
			m_checkRequest = new BriveliaAuthLicenseCodeRequest();
			m_checkRequest.Request(key, (result, storageError) => {
				m_checkRequest = null;
				if (storageError == null && result.code == 200)
				{
					SetState(LicenseState.Licensed);
				}
				else
				{
					logger.N("license:stored license key not accepted");
					SetState(LicenseState.Free);
				}
			});
		}

		/// <summary>
		/// Keeps a key the licence server has just accepted.
		/// </summary>
		public void Store(string licenseKey)
		{
			File.WriteAllText(LicenseFilePath(), EncodeDecodePassword.Encode(licenseKey));
			SetState(LicenseState.Licensed);
		}

		/// <summary>
		/// Errors from deleting are swallowed, so removing a missing file does nothing.
		/// </summary>
		public void Remove()
		{
			try
			{
				File.Delete(LicenseFilePath());
			}
			catch (Exception)
			{
			}
			SetState(LicenseState.Free);
		}

		private void SetState(LicenseState newState)
		{
			var oldState = m_state;
			m_state = newState;
			if (oldState != newState)
			{
				Listener?.licenseStateChanged(this, oldState, newState);
			}
		}

		private string LoadLicenseKey()
		{
			try
			{
				var path = LicenseFilePath();
				if (File.Exists(path))
				{
					return EncodeDecodePassword.Decode(File.ReadAllText(path));
				}
			}
			catch (Exception)
			{
			}
			return null;
		}

		private string LicenseFilePath()
		{
			return Path.Append(SystemInfos.LicenseFileDirectory(), "license.dat");
		}
	}
}
