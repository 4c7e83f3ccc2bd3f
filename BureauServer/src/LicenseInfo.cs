using System.Linq;
using BureauServer.BusinessObjects;

namespace BureauServer
{
	/// <summary>
	/// The licence, as the native client DLL reports it at start. Until SetValuesFromKlientDLLInit
	/// copies a licence there is none: no flag is set and no user is allowed.
	/// </summary>
	public class LicenseInfo
	{
		public string CustomerNo { get; private set; } = string.Empty;
		public string OrgNo { get; private set; } = string.Empty;
		public string Contact { get; private set; } = string.Empty;
		public string EMail { get; private set; } = string.Empty;
		public string Version { get; private set; } = string.Empty;
		public string ValidTo { get; private set; } = string.Empty;
		public int MaxUsers { get; private set; }
		public int DemoDaysLeft { get; private set; }
		public bool Trial { get; private set; }
		public bool NoInfoline { get; private set; }
		public bool IsVersionLimitLicense { get; private set; }
		public bool IsDateLimitLicense { get; private set; }
		public bool IsLimitedSubscriptionApplication { get; private set; }
		public bool IsEducationLicense { get; private set; }
		public bool IsBRASAFENLicense { get; private set; }

		/// <summary>
		/// The active users of the list, with the given one counted as it is now (a new user when
		/// none is given), against the licensed number.
		/// </summary>
		public bool IsMaxUsersExceeded(ListOfProgramUsers programUsers, ProgramUser selected)
		{
			int active = (programUsers == null ? 0 : programUsers.Count(p => p != selected && p.ProgramUserStatus == ProgramUser.ProgramUserStatusEnum.Active))
				+ (selected == null || selected.ProgramUserStatus == ProgramUser.ProgramUserStatusEnum.Active ? 1 : 0);
			return active > MaxUsers;
		}

		/// <summary>
		/// Takes the licence from the native client DLL's answer to its init. KlientDLLInit carries
		/// no licence values, so this holder stays without a licence.
		/// </summary>
		public void SetValuesFromKlientDLLInit(Alsavan.KlientDLL.KlientDLLInit klientInit)
		{
		}
	}
}
