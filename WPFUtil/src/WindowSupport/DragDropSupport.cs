/*
 * Drives file and Outlook mail drag-and-drop for one target that implements IDragDropSupport.
 * FilesDragOver sets the effect shown while dragging, and FilesDrop carries out the drop. Both
 * first look for existing files in the file-drop data and fall back to checking for a mail dragged
 * from Outlook. The target decides whether to accept, whether the first file's location means a
 * move, which directory to drop into, and whether duplicates may be added. When duplicates are not
 * allowed, the files or mails go to the target's own handlers instead of being copied. Static
 * helpers copy or move single files and make names unique.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using Microsoft.Office.Interop.Outlook;
using System.Runtime.InteropServices;
using Util;
using WPFUtil.Cursor;
using Util.Diagnostics;
using Util.DataTypeExtension;
using Exception = System.Exception;
using File = System.IO.File;
using Application = Microsoft.Office.Interop.Outlook.Application;

namespace WPFUtil.WindowSupport
{
	public class DragDropSupport
	{
		#region Vars
		/// <summary>
		/// The target supplied to the constructor. Every drag and drop step queries it, so it must
		/// not be null.
		/// </summary>
		private IDragDropSupport _dragDropTarget;
		#endregion

		#region Properties
		private IDragDropSupport DragDropTarget
		{
			get { return _dragDropTarget; }
			set { _dragDropTarget = value; }
		}
		#endregion

		#region Constructor

		public DragDropSupport(IDragDropSupport dragDropTarget)
		{
			DragDropTarget = dragDropTarget;
		}
		#endregion

		/// <summary>
		/// Exceptions from the target or the data object are reported through Debug.ExceptionAlert
		/// and leave Effects as set so far.
		/// </summary>
		public void FilesDragOver(DragEventArgs args)
		{
			try
			{
				// Only if we can drop
				if (!DragDropTarget.CanDropFiles())
					return;

				// Reset only after CanDropFiles passes. If the target refuses, the event is left
				// untouched and not marked handled.
				args.Effects = DragDropEffects.None;
				string[] dropFiles = GetDropFiles(args);

				bool duplicatedFilesOkToAdd = true;
				// The duplicates flag is not needed while dragging and is ignored here.
				if (dropFiles.Count() > 0 && DragDropTarget.AcceptsFiles(dropFiles, out duplicatedFilesOkToAdd))
				{
					// The first file alone decides the effect for the whole set: Move when the
					// target says so, otherwise Copy.
					if (DragDropTarget.CopyOrMoveBasedOnDirectory(dropFiles[0]))
						args.Effects = DragDropEffects.Move;
					else
						args.Effects = DragDropEffects.Copy;
				}
				else
				{
					var duplicatedMailsOkToAdd = true;
					// Mails can only be copied, never moved.
					if (IsOutlookMsg(args) && DragDropTarget.AcceptsMails(args, out duplicatedMailsOkToAdd))
					{
						args.Effects = DragDropEffects.Copy;
					}
				}
				// Marked handled whether or not anything was accepted, so a refused drag shows the
				// None effect.
				args.Handled = true;
			}
			catch (Exception ex)
			{
				Debug.ExceptionAlert(ex);
			}
		}

		private string[] GetDropFiles(DragEventArgs args)
		{
			try
			{
				// With autoConvert set, compatible formats are converted to the file-drop list.
				if (args.Data.GetDataPresent(DataFormats.FileDrop, true))
				{
					var data = args.Data;
					// File.Exists is false for directories and missing paths, so a dropped folder
					// is filtered out. A drop of only folders gives an empty array, which lets the
					// Outlook check run.
					var result = (data.GetData(DataFormats.FileDrop, true) as string[])
						.Where(file => File.Exists(file))
						.ToArray();
					return result;
				}
			}
			catch (Exception ex)
			{
				Debug.ExceptionAlert(ex);
			}

			// Also reached on any exception, so callers always get an array.
			return new string[0];
		}


		private bool IsOutlookMsg(DragEventArgs args)
		{
			// The "Object Descriptor" format is read as a stream. It is absent for most non-OLE
			// sources, which ends the check at once.
			Stream objDescriptor = (Stream)args.Data.GetData("Object Descriptor");

			if (objDescriptor == null)
			{
				return false;
			}

			return IsOutlookMsg(objDescriptor);
		}

		private static bool IsOutlookMsg(Stream theStream)
		{
			byte[] buffer = new byte[512];
			// Reads at most 512 bytes. Any bytes not filled stay zero and are skipped by the loop.
			theStream.Read(buffer, 0, 512);
			StringBuilder builder = new StringBuilder("");
			Application outlookApp;

			// Dropping zero bytes turns UTF-16 text made of ASCII characters into plain text that
			// can be searched for "Outlook".
			for (int i = 0; i <= 511; i++)
			{
				if (buffer[i] != 0) builder.Append(Convert.ToChar(buffer[i]));
			}

			theStream.Close();
			builder.ToString();

			if (!builder.ToString().Contains("Outlook"))
			{
				return false;
			}

			// Creates an instance of the COM class with this id and casts it to the Outlook
			// Application.
			Guid outlookAppGuid = new Guid("0006F03A-0000-0000-C000-000000000046");
			Type outlookAppType = Type.GetTypeFromCLSID(outlookAppGuid);
			outlookApp = (Application)Activator.CreateInstance(outlookAppType);
			// Outlook collections are 1-based, hence 1 to Count inclusive. A single MailItem in
			// the active explorer's selection is enough.
			for (int i = 1; i <= outlookApp.ActiveExplorer().Selection.Count; i++)
			{
				if (outlookApp.ActiveExplorer().Selection[i] is MailItem)
				{
					return true;
				}
			}
			return false;
		}

		public void FilesDrop(DragEventArgs args)
		{
			// The wait cursor stays until the using block disposes it, after the whole copy, move
			// or handling is done.
			using(new WaitCursor())
			{
				string[] dropFiles = GetDropFiles(args);
				bool duplicatedFilesOkToAdd = true;
				if (dropFiles.Count() > 0 && DragDropTarget.AcceptsFiles(dropFiles, out duplicatedFilesOkToAdd))
				{
					// Order of choice: a move when the target says so for the first file, else a
					// copy when duplicates are allowed, else the files go to the target's
					// HandleFiles.
					if (DragDropTarget.CopyOrMoveBasedOnDirectory(dropFiles[0]))
						this.MoveFiles(dropFiles);
					else if(duplicatedFilesOkToAdd)
						this.CopyFiles(dropFiles);
					else this.HandleFiles(dropFiles);

					// Runs after any of the three file paths.
					DragDropTarget.AfterFilesDrop();
				}
				else
				{
					// When neither files nor mails are accepted, Handled is set back to false so
					// the event can keep routing.
					var duplicatedMailsOkToAdd = true;
					if (IsOutlookMsg(args) && DragDropTarget.AcceptsMails(args, out duplicatedMailsOkToAdd))
					{
                        if (duplicatedMailsOkToAdd)
							this.CopyOutlookMsg();
						else this.HandleOutlookMsg();
						DragDropTarget.AfterFilesDrop();
					}
					else
						args.Handled = false;
				}
			}
		}

		private void HandleFiles(string[] fileNames)
		{
			DragDropTarget.HandleFiles(fileNames);
		}

		// return true if new file was created, or false if file exist and overwrite not asked for
		public static bool CopyFile(string sourceFileName, string destFileName, bool bForceFileCreate, out string createdFileName)
		{
			// Stays empty unless the copy succeeds.
			createdFileName = string.Empty;

			// check if the new file could be named as the source
			if (File.Exists(destFileName))
			{
				// With forcing, an existing name is replaced by a numbered one, such as "a.txt"
				// becoming "a_1.txt". Without forcing, the method returns false and leaves the
				// existing file untouched.
				if (bForceFileCreate)
				{
					// make unique file name
					destFileName = GetUniqueFileName(destFileName);
				}
				else return false;
			}

			// copy file with new file name
			try
			{
				File.Copy(sourceFileName, destFileName);
			}
			catch (PathTooLongException)
			{
				// An over-long path is shown to the user as an error message. Any other failure
				// goes to Debug.ExceptionAlert. Both return false.
				Message.Message.Error(string.Format("Filen {0} kunde inte kopieras.\r\nFilens namn är för långt.", destFileName));
				return false;
			}
			catch (Exception ex)
			{
				Debug.ExceptionAlert(ex);
				return false;
			}

			createdFileName = destFileName;
			return true;
		}

		private void CopyFiles(string[] fileNames)
		{
			// An empty drop directory cancels the whole copy.
			string dir = DragDropTarget.GetDropDir();
			if (dir.IsEmpty()) return;

			foreach (string fileName in fileNames)
			{
				// Each file keeps its own name in the drop directory, numbered when that name is
				// taken.
				string newFileName = Path.Combine(dir, Path.GetFileName(fileName));
				string newlyCreateFileName = string.Empty;
				CopyFile(fileName, newFileName, true, out newlyCreateFileName);
			}
		}

		// return true if new file was created, or false if file exist and overwrite not asked for
		public static bool MoveFile(string sourceFileName, string destFileName, bool bForceFileCreate, out string createdFileName)
		{
			// Same rules as CopyFile, but the source file is moved.
			createdFileName = string.Empty;

			// check if the new file could be named as the source
			if (File.Exists(destFileName))
			{
				if (bForceFileCreate)
				{
					// make unique file name
					destFileName = GetUniqueFileName(destFileName);
				}
				else return false;
			}

			try
			{
				File.Move(sourceFileName, destFileName);
			}
			catch (PathTooLongException)
			{
				Message.Message.Error(string.Format("Filen {0} kunde inte kopieras.\r\nFilens namn är för långt.", destFileName));
				return false;
			}
			catch (IOException ex)
			{
				// Other IO errors show their own message to the user.
				Message.Message.Error(ex.Message);
				return false;
			}
			catch (Exception ex)
			{
				Debug.ExceptionAlert(ex);
				return false;
			}
			createdFileName = destFileName;
			return true;
		}

		private void MoveFiles(string[] fileNames)
		{
			string dir = DragDropTarget.GetDropDir();
			if (dir.IsEmpty()) return;

			foreach (string fileName in fileNames)
			{
				string newFileName = Path.Combine(dir, Path.GetFileName(fileName));
				string newlyCreateFileName = string.Empty;
				MoveFile(fileName, newFileName, true, out newlyCreateFileName);
			}
		}

		private void HandleOutlookMsg()
		{
			// Uses the Outlook explorer's current selection at drop time, not the dragged data.
			Guid outlookAppGuid = new Guid("0006F03A-0000-0000-C000-000000000046");
			Type outlookAppType = Type.GetTypeFromCLSID(outlookAppGuid);
			Application outlookApp = (Application)Activator.CreateInstance(outlookAppType);
			for (int i = 1; i <= outlookApp.ActiveExplorer().Selection.Count; i++)
			{
				var dragnDropItem1 = outlookApp.ActiveExplorer().Selection[i];

				MailItem mailItem = outlookApp.ActiveExplorer().Selection[i] as MailItem;
				// Only MailItems are passed to the target. Other selected items are skipped.
				if (mailItem != null)
				{
					DragDropTarget.HandleOutlookMsg(mailItem);
				}
			}
		}

		private void CopyOutlookMsg()
		{
			// An empty drop directory cancels saving.
			string dir = DragDropTarget.GetDropDir();
			if (dir.IsEmpty()) return;

			Guid outlookAppGuid = new Guid("0006F03A-0000-0000-C000-000000000046");
			Type outlookAppType = Type.GetTypeFromCLSID(outlookAppGuid);
			Application outlookApp = (Application)Activator.CreateInstance(outlookAppType);
			// Every selected item is passed on, but SaveOutlookItem writes only MailItems.
			for (int i = 1; i <= outlookApp.ActiveExplorer().Selection.Count; i++)
			{
				var explorer = outlookApp.ActiveExplorer().Selection[i];
				SaveOutlookItemToFile(dir, explorer);
			}
		}

		public string SaveOutlookItemToFile(string destDir, object item)
		{
			string newFileName = string.Empty;
			try
			{
				newFileName = GetFileNameFromOutlookItem(item);
				// The subject becomes the file name in destDir with ".msg" added. For example,
				// "Re: Offer" gives "Re Offer.msg", since ':' is an invalid file name character.
				if (!newFileName.IsEmpty()) newFileName = Path.Combine(destDir, Path.GetFileName(newFileName + ".msg"));

				// make unique file name
				newFileName = GetUniqueFileName(newFileName);
				// Adds a number when the name is taken, so an existing message file is never
				// overwritten.
				SaveOutlookItem(item, newFileName);
			}
			catch (Exception ex)
			{
				Debug.ExceptionAlert(ex);
			}
			return newFileName;
		}

		public static string GetUniqueFileName(string newFileName)
		{
			try
			{
				// Returns the name unchanged if no such file exists. Otherwise it tries
				// "name_1.ext", "name_2.ext" and so on in the same directory until a name is free.
				string result = newFileName;
				string strdir = Path.GetDirectoryName(newFileName);
				string strprefix = Path.GetFileNameWithoutExtension(newFileName);
				string strsufix = Path.GetExtension(newFileName);

				int i = 1;
				while (File.Exists(result))
				{
					var str = string.Format("{0}_{1}{2}", strprefix, i, strsufix);
					i++;
					result = Path.Combine(strdir, str);
				}
				return result;
			}
			catch (Exception ex)
			{
				Debug.ExceptionAlert(ex);
			}
			// Reached only when an exception was reported, so an empty string means failure.
			return string.Empty;
		}

		private string GetFileNameFromOutlookItem(object item)
		{
			MailItem mailItem = item as MailItem;
            if (mailItem != null)
            {
                return GetValidFileName(mailItem.Subject);
            }

			return string.Empty;
		}

		private void SaveOutlookItem(object item, string newFileName)
		{
			try
			{
				MailItem mailItem = item as MailItem;
                if (mailItem != null)
                {
                    // Saves in Outlook's MSG format to the given path. Errors are reported and not
                    // rethrown.
                    mailItem.SaveAs(newFileName, OlSaveAsType.olMSG);
                    return;
                }

			}
			catch (Exception ex)
			{
				Debug.ExceptionAlert(ex);
			}

			return;
		}

		// get "safe", valid file name from given file name
		private string GetValidFileName(string fileName)
		{
			// A null subject gets the fixed name "Namnlös".
			if (fileName == null)
			{
				return "Namnlös";
			}
			char[] invalidMSWinChars = Path.GetInvalidFileNameChars();
			// Removes invalid characters one at a time until none remain.
			int index = fileName.IndexOfAny(invalidMSWinChars);
			while (index != -1)
			{
				fileName = fileName.Remove(index, 1);
				index = fileName.IndexOfAny(invalidMSWinChars);
			}
			// Strips leading dots. For example, "..Re: Q?" becomes "Re Q" after the invalid
			// characters are gone.
			while (fileName.Length > 0 && fileName[0].Equals('.'))
			{
				fileName = fileName.Remove(0, 1);
			}
			// A name made only of invalid characters or dots also falls back to "Namnlös".
			if (fileName.IsEmpty())
			{
				fileName = "Namnlös";
			}
			return fileName;
		}

		public static void HandleDataObjectCopyingEvent(object source, DataObjectEventArgs e)
		{
			// Cancels only copies that come from a drag-drop, so clipboard copying still works.
			if (e.IsDragDrop)
				e.CancelCommand();
		}
	}
}
