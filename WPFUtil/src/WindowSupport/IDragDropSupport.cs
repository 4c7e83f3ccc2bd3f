/*
 * Contract for a drop target that says whether it takes files or mails, with out flags choosing
 * copy, and provides its drop directory and handlers.
 */
namespace WPFUtil.WindowSupport
{
	using System.Windows;

	public interface IDragDropSupport
	{
		bool CanDropFiles();
		bool AcceptsFiles(string[] strfiles, out bool bCopyFiles);
		bool AcceptsMails(DragEventArgs args, out bool bCopyMails);
		void HandleOutlookMsg(object mailItem);
		string GetDropDir();
		void AfterFilesDrop();
		void HandleFiles(string[] fileNames);
		bool CopyOrMoveBasedOnDirectory(string dir);
	}
}
