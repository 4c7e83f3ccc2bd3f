using System;
using System.Security.Cryptography;
using System.Text;
using BureauServer.BusinessObjects;

namespace BureauServer.Helpers
{
	/// <summary>
	/// Program users' passwords are stored as a one-way hash of the password together with the
	/// bureau and the user (the user's id from the converted database when there is one), so the
	/// same password gives another value for another user.
	/// </summary>
	public static class PasswordHelper
	{
		public static void GetEncrypted(Bureau bureau, Guid programUserId, int? oldUserId, string password, out string encryptedPassword)
		{
			string text = string.Format("{0}|{1}|{2}", bureau == null ? Guid.Empty : bureau.BureauId,
				oldUserId.HasValue ? oldUserId.Value.ToString() : programUserId.ToString(), password ?? string.Empty);
			using (SHA256 sha256 = SHA256.Create())
				encryptedPassword = Convert.ToBase64String(sha256.ComputeHash(Encoding.UTF8.GetBytes(text)));
		}

		public static bool IsEqual(Bureau bureau, ProgramUser programUser, string password)
		{
			string encryptedPassword;
			GetEncrypted(bureau, programUser.ProgramUserId, programUser.OldUserId, password, out encryptedPassword);
			return encryptedPassword == programUser.Password;
		}
	}
}
