using System;
using Alsavan;

namespace Alsavan.ManagedBackup
{
	#region eBackupType Enum
	/// <summary>
	/// Backup is value zero and therefore the default; BackupEmail is a separate mode from Backup.
	/// </summary>
	public enum eBackupType {Backup, Restore, BackupEmail}; 
	#endregion
}
