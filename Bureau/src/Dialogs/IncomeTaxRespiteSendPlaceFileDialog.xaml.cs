/*
 * Warns that files are already waiting in the transfer folder, and lets the user list the
 * customers in them or start a new delivery. The caller sets SRUFile. Loaded reads only the first
 * line to classify the file as respite, income tax or unreadable, and that sets the info text and
 * help path. Clicking the link rereads the whole file with the reader that matches the
 * classification. The reader checks that the form blocks nest correctly and lists matching
 * customers from the server's customer list. isFileContentOK and isRespiteFile carry the result
 * from Loaded to the readers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BureauServer.BusinessObjects;
using Bureau.BureauUtil;
using WPFUtil.Enums;
using Util;
using Util.CommonDialogSupport;
using Util.Diagnostics;
using WPFUtil.Dialog;
using WPFUtil.CommonDialogs;

namespace Bureau.Dialogs
{
	/// <summary>
	/// Interaction logic for IncomeTaxRespiteSendPlaceFileDialog
	/// </summary>
	public partial class IncomeTaxRespiteSendPlaceFileDialog : Dialog
	{
		#region Data Members
		/// <summary>
		/// Full path of the existing file. It must be set before Loaded runs.
		/// </summary>
		public string SRUFile;
		/// <summary>
		/// Starts true. Loaded clears it for an unreadable first line, and the readers overwrite it
		/// at every block marker. While it is false, the link shows only the error message.
		/// </summary>
		bool isFileContentOK = true;
		/// <summary>
		/// Set only in Loaded and never cleared afterwards.
		/// </summary>
		bool isRespiteFile;
		string errorMessage = "Filen är inte korrekt. Läsning av fil avbryts.";
		string differentText;

		#endregion

		#region Constructors

		/// <summary>
		/// IncomeTaxRespiteSendPlaceFileDialog constructor
		/// </summary>
		public IncomeTaxRespiteSendPlaceFileDialog()
		{
			try
			{
				this.InitializeComponent();

				if (App.IsRunning && HelpUtil.IsDuringGenerateHelpIdFile) { }
			}
			catch (Exception ex)
			{
				Debug.ExceptionAlert(ex);
				throw ex;
			}
		}

		#endregion

		/// <summary>
		/// Until Loaded has classified the file, isRespiteFile is false, so the declarations
		/// section is returned.
		/// </summary>
		public override string GetHelpPath(string helpPath)
		{
			string respitePath = isRespiteFile ? "anstånd" : "deklarationer";
			return helpPath + respitePath;
		}

		#region Eventhandlers

		private void RespitePlaceFileDialog_Loaded(object sender, RoutedEventArgs e)
		{
			// Undvik problem i designläge
			if (App.IsRunning == false)
			{
				return;
			}
			try
			{
				// Only the first line is needed for classification, so the stream is closed right
				// after reading it.
				StreamReader sr = new StreamReader(this.SRUFile, Encoding.GetEncoding(850));
				string sruFileContent = sr.ReadLine();
				sr.Close();
				differentText = String.Empty;

				if (!string.IsNullOrEmpty(sruFileContent) && sruFileContent.Contains("#BLANKETT "))
				{
					// The marker is removed without its trailing space so that a leading space
					// stays. For example, "#BLANKETT ANST" becomes " ANST", which matches " ANST".
					if (sruFileContent.Replace("#BLANKETT", String.Empty).Contains(" ANST"))
					{
						isRespiteFile = true;
					}
					differentText = isRespiteFile ? "anstånd" : "deklarationer";
				}
				else
				{
					// This covers an empty file, a null first line or a missing form marker.
					// isRespiteFile then stays false.
					isFileContentOK = false;
					differentText = "oläsligt syfte";
				}

				this.tblInfo.Text = "Det finns redan filer för " + differentText +
					" i mappen för sändning till Skatteverket via filöverföringstjänst.\n" +
					"Sökvägen till tidigare fil hittar du under Arkiv - Byråunderhåll - Programinställningar, Export till filöverföringstjänst." +
					"\n\nOm du inte skickat filerna till Skatteverket, ska du välja knappen 'Avbryt' och först skicka iväg filerna." +
					"\n\nHar filerna skickats till Skatteverket, väljer du istället att klicka på knappen 'Ta bort och skapa nytt sändningspaket'.";
				this.tblHyperLinkShowRecentCustomers.Text = "Klicka här för att se vilka kunder, som ingår i de filer, som finns sedan tidigare.";
			}
			catch (Exception ex)
			{
				Debug.ExceptionAlert(ex);
				throw;
			}
		}

		private void btnCreateNewDelivery_Click(object sender, RoutedEventArgs e)
		{
			// Stäng Dialog
			this.CloseDialog(DialogResult.OK);
		}

		/// <summary>
		/// Chooses the reader from the classification Loaded made. An unreadable file only gets the
		/// error message.
		/// </summary>
		private void HyperLinkTextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			try
			{
				if (isFileContentOK)
				{
					if (isRespiteFile)
					{
						ReadAndPresentContentRespite();
					}
					else
					{
						ReadAndPresentContentIncomeTax();
					}
				}
				else
				{
					WPFUtil.Message.Message.Error(this.errorMessage);
				}
				
			}
			catch (Exception ex)
			{
				Debug.ExceptionAlert(ex);
				throw ex;
			}
		}

		#endregion

		#region Subroutines

		private void ReadAndPresentContent()
		{
			try
			{
				LogMessage logMsg = new LogMessage();
				StreamReader sr = new StreamReader(this.SRUFile, Encoding.GetEncoding(850));
				string line = sr.ReadLine();
				string blanketType = String.Empty;
				string customerName = String.Empty;
				string orgNo = String.Empty;
				int blockCount = 0;
				List<Customer> customers = null;



				if (isRespiteFile)
				{
					logMsg.Header = "Kunder i den befintliga anståndsfilen för senast skapade Byråanstånd";
					logMsg.Append("Namn\t\tOrg.nummer");
				}
				else
				{
					logMsg.Header = "Kunder i den befintliga SRU-filen för senast skapade fil för inlämning av deklarationer";
					logMsg.Append("Namn\t\tOrg.nummer\tBlankett\n");

				}

				customers = App.BureauServerAPI.Customers.GetList(true);

				while (line != null)
				{
					if (line.Contains("#BLANKETT "))
					{
						isFileContentOK = blockCount == 0;
						blanketType = line.Replace("#BLANKETT ", String.Empty);
						blockCount = 1;
					}
					else if (line.Contains("#IDENTITET ") && !isRespiteFile)
					{
						orgNo = line.Replace("#IDENTITET ", String.Empty);
						orgNo = orgNo.Substring(0, orgNo.IndexOf(" "));

						Customer customer = customers.Find(c => c.OrgNo.Equals(orgNo));

						if (customer != null)
						{
							orgNo = customer.IsPrivatperson ? Util.DataTypes.OrgNo
									.GetPersonalNoForSave(customer.OrgNo) : Util.DataTypes.OrgNo.GetPersonalNoForDisplay(customer.OrgNo);
						}
					}
					else if (line.Contains("#UPPGIFT 4 "))
					{
						orgNo = line.Replace("#UPPGIFT 4 ", String.Empty);
						Customer customer = customers.Find(c => c.OrgNo.Equals(orgNo));

						if (customer != null)
						{
							var formattedOrgNo= customer.IsPrivatperson ?
									Util.DataTypes.OrgNo.GetPersonalNoForSave(customer.OrgNo) :
									Util.DataTypes.OrgNo.GetPersonalNoForDisplay(customer.OrgNo);
							logMsg.Append(customer.DisplayName + "\t\t" + formattedOrgNo);
						}
					}
					else if (line.Contains("#NAMN ") && !isRespiteFile)
					{
						customerName = line.Replace("#NAMN ", String.Empty);
					}
					else if (line.Contains("#BLANKETTSLUT"))
					{
						isFileContentOK = blockCount == 1;
						if (!isRespiteFile)
						{
							logMsg.Append(customerName + "\t\t" + orgNo + "\t" + blanketType);
						}
						blockCount = 0;
					}
					else if (line.Contains("#FIL_SLUT"))
					{
						break;
					}

					if (!isFileContentOK)
					{
						WPFUtil.Message.Message.Error(this.errorMessage);
						break;
					}

					line = sr.ReadLine();
				}
				sr.Close();

				if (!isFileContentOK)
				{
					new WPFUtil.CommonDialogs.LogMessageDialog(logMsg)
					{
						ButtonOKText = "Stäng"
					}.ShowDialog(this);
				}

			}
			catch (Exception ex)
			{
				Debug.ExceptionAlert(ex);
				throw ex;
			}
		}

		/// <summary>
		/// Lists income-tax forms as a small state machine. blockCount is 0 outside a block and 1
		/// inside one. A form marker is valid only at 0 and an end marker only at 1, so two form
		/// markers in a row set isFileContentOK to false. Each end marker appends one line with the
		/// latest name, org number and form type. A field missing from a block carries over from
		/// the previous block.
		/// </summary>
		private void ReadAndPresentContentIncomeTax()
		{
			try
			{
				LogMessage logMsg = new LogMessage();
				StreamReader sr = new StreamReader(this.SRUFile, Encoding.GetEncoding(850));
				string line = sr.ReadLine();
				string blanketType = String.Empty;
				string customerName = String.Empty;
				string orgNo = String.Empty;
				int blockCount = 0;

				logMsg.Header = "Kunder i den befintliga SRU-filen för senast skapade fil för inlämning av deklarationer";
				logMsg.Append("Namn - Org.nummer - Blankett\n");

				List<Customer> customers = App.BureauServerAPI.Customers.GetList(true);

				while (line != null)
				{
					if (line.Contains("#BLANKETT "))
					{
						isFileContentOK = blockCount == 0;
						blanketType = line.Replace("#BLANKETT ", String.Empty);
						blockCount = 1;
					}
					else if (line.Contains("#IDENTITET "))
					{
						orgNo = line.Replace("#IDENTITET ", String.Empty);
						// Keeps the text up to the first space. If there is no space, IndexOf
						// returns -1 and Substring throws, and the catch below alerts and
						// rethrows.
						orgNo = orgNo.Substring(0, orgNo.IndexOf(" "));

						// The match compares the raw org number exactly. A customer that is found
						// replaces it with the save format for private persons or the display
						// format for everyone else. Unknown numbers are shown as read.
						Customer customer = customers.Find(c => c.OrgNo.Equals(orgNo));

						if (customer != null)
						{
							orgNo = customer.IsPrivatperson ? Util.DataTypes.OrgNo
									.GetPersonalNoForSave(customer.OrgNo) : Util.DataTypes.OrgNo.GetPersonalNoForDisplay(customer.OrgNo);
						}
					}
					else if (line.Contains("#NAMN ") && !blanketType.Equals("ANST"))
					{
						customerName = line.Replace("#NAMN ", String.Empty);
					}
					else if (line.Contains("#BLANKETTSLUT"))
					{
						isFileContentOK = blockCount == 1;
						logMsg.Append(customerName + " - " + orgNo + " - " + blanketType);
						blockCount = 0;
					}
					else if (line.Contains("#FIL_SLUT"))
					{
						// Lines after the end marker are never read.
						break;
					}

					// This check runs after every line. The first structural error shows the
					// message, stops reading and suppresses the customer list.
					if (!isFileContentOK)
					{
						WPFUtil.Message.Message.Error(this.errorMessage);
						break;
					}

					line = sr.ReadLine();
				}
				sr.Close();

				// The flag changes only at markers, so a file that ends inside an open block still
				// passes and is listed.
				if (isFileContentOK)
				{
					new WPFUtil.CommonDialogs.LogMessageDialog(logMsg)
					{
						Title = "Kunder i SRU-fil skapad sedan tidigare",
						ButtonOKText = "Stäng"
					}.ShowDialog(this);
				}


			}
			catch (Exception ex)
			{
				Debug.ExceptionAlert(ex);
				throw ex;
			}
		}

		/// <summary>
		/// Lists customers in a respite file, using the same block-nesting check as the income-tax
		/// reader. Each "#UPPGIFT 4 " line gives an org number, which is the rest of the line. Only
		/// numbers that match a known customer are appended, with its display name. Unknown numbers
		/// are skipped silently.
		/// </summary>
		private void ReadAndPresentContentRespite()
		{
			try
			{
				LogMessage logMsg = new LogMessage();
				StreamReader sr = new StreamReader(this.SRUFile, Encoding.GetEncoding(850));
				string line = sr.ReadLine();
				string orgNo = String.Empty;
				int blockCount = 0;


				logMsg.Header = "Kunder i den befintliga anståndsfilen för senast skapade Byråanstånd";
				logMsg.Append("Namn - Org.nummer");
				List<Customer> customers = App.BureauServerAPI.Customers.GetList(true);

				while (line != null)
				{
					if (line.Contains("#BLANKETT "))
					{
						// Form markers here only update the nesting state; the form type itself is
						// not used.
						isFileContentOK = blockCount == 0;
						blockCount = 1;
					}
					else if (line.Contains("#UPPGIFT 4 "))
					{
						orgNo = line.Replace("#UPPGIFT 4 ", String.Empty);
						Customer customer = customers.Find(c => c.OrgNo.Equals(orgNo));

						if (customer != null)
						{
							var formattedOrgNo = customer.IsPrivatperson ?
										Util.DataTypes.OrgNo.GetPersonalNoForSave(customer.OrgNo) : Util.DataTypes.OrgNo.GetPersonalNoForDisplay(customer.OrgNo);
							logMsg.Append(customer.DisplayName + " - " + formattedOrgNo);
						}
					}
					else if (line.Contains("#BLANKETTSLUT"))
					{
						isFileContentOK = blockCount == 1;
						blockCount = 0;
					}
					else if (line.Contains("#FIL_SLUT"))
					{
						break;
					}

					if (!isFileContentOK)
					{
						WPFUtil.Message.Message.Error(this.errorMessage);
						break;
					}

					line = sr.ReadLine();
				}
				sr.Close();

				if (isFileContentOK)
				{
					// Skapa och visa dialogen
					new WPFUtil.CommonDialogs.LogMessageDialog(logMsg)
					{
						ButtonOKText = "Stäng"
					}.ShowDialog(this);
				}


			}
			catch (Exception ex)
			{
				Debug.ExceptionAlert(ex);
				throw ex;
			}
		}

		#endregion
	}
}
