using System;
using Alsavan;

namespace Alsavan.ManagedBackup
{
	#region eBackupType Enum
	/// <summary>
	/// Backup is value zero and therefore the default; BackupEmail is a separate mode from Backup.
	/// </summary>
	public enum eBackupType {Backup, Restore, BackupEmail,
		// A restore into a bureau database just created; BACKUP is Bureau's name for Backup.
		OPENINGDATABASECREATEDFROMENTERPRISEMANAGER, BACKUP = Backup}; 
	#endregion
}
