using System;

namespace fennerix {
	/// <summary>
	/// Methods that relate to the encoding and decoding of pass codes stored in the settings file. The purpose is to
	/// decrease the possibility that someone can read a password out of a file (such as a virus scanner memory dump)
	/// by accident.
	/// </summary>
	class AccountPassCode {

		/// <summary>
		/// Encoded version of a pass code that should be used when the account has an empty pass code.
		/// </summary>
		/// <param name="account">Account that needs an encoded pass code</param>
		/// <returns>Pass code</returns>
		public static string EncodedEmptyPassCode(Account account) {
			// The seed follows the tick count, so encoding the same pass code twice gives
			// different text; checks therefore decode and compare rather than re-encode.
			UInt16 seed = (UInt16)(System.Environment.TickCount%0x10000);
			return EncodeDecodePassword.Encode(CraftedAccountID(account), seed);
		}

		/// <summary>
		/// Encode a pass code for storage in an account (the pass code gets stord in the settings file).
		/// </summary>
		/// <param name="passCode">Actual pass code</param>
		/// <param name="account">Account to use to encode the pass code</param>
		/// <returns>Encoded pass code that can be stored in a file</returns>
		public static string EncodedPassCode(string passCode, Account account) {
			// A null pass code throws here. An empty one encodes only the crafted ID, which is
			// what IsEmptyPassCode tests for.
			if (passCode.Length == 0)
				return EncodedEmptyPassCode(account);

			UInt16 seed = (UInt16)(System.Environment.TickCount%0x10000);
			// Appending the crafted account ID ties the stored value to this account, so it will
			// not match under another account.
			return EncodeDecodePassword.Encode(passCode + CraftedAccountID(account), seed);
		}

		/// <summary>
		/// Is a returned pass code the result of an account with an empty pass code?
		/// </summary>
		/// <param name="account">Account</param>
		/// <returns>True if is empty pass code</returns>
		public static bool IsEmptyPassCode(string encodedPassCode, Account account) {
			var craftedAccountID = CraftedAccountID(account);
			var decodedPassCode = EncodeDecodePassword.Decode(encodedPassCode);
			// The decoded text equals the crafted ID alone only when nothing was put in front of
			// it, meaning the pass code was empty.
			return decodedPassCode == craftedAccountID;
		}

		/// <summary>
		/// Does an encoded pass code match the unencoded pass code?
		/// </summary>
		/// <param name="passCode">Unencoded pass code</param>
		/// <param name="encodedPassCode">Encoded pass code</param>
		/// <param name="account">Account (needed to match against a portion of the encoded pass code)</param>
		/// <returns>True if both pass codes are the same, false if not</returns>
		public static bool MatchesPassCode(string passCode, string encodedPassCode, Account account) {
			// A null decode becomes "", which never matches, since a crafted pass code always
			// holds at least "!@*".
			return (EncodeDecodePassword.Decode(encodedPassCode)??"") == CraftedPassCode(passCode, account);
		}

		/// <summary>
		/// Crafted version of the account ID that has some system specifics encoded into it first.
		/// </summary>
		/// <param name="account">Account</param>
		/// <returns>Crafted string version of the account ID</returns>
		private static string CraftedAccountID(Account account) {
			string accountId = account.ID;
 			// Matching rebuilds this value on every check, so Encode of the account ID must return
 			// the same text each time.
 			string crafter = EncodeDecodePassword.Encode(accountId);
			// Min keeps Substring from throwing when the encoded ID is shorter than 17 characters.
			int length = Math.Min(crafter.Length, 17); //"17" just because
			string myCrafter = crafter.Substring(0, length);
			return "!" + accountId + "@" + myCrafter + "*";
		}

		/// <summary>
		/// Crafted version of the pass code that includes information about the account.
		/// </summary>
		/// <param name="passCode">Pass code</param>
		/// <param name="account">Account</param>
		/// <returns>Crafted string version of the pass code</returns>
		private static string CraftedPassCode(string passCode, Account account) {
			return passCode + CraftedAccountID(account);
		}

	}
}
