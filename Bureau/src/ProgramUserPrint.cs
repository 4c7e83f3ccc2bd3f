/*
 * Prints program users through the PrintHelper base. HandlePrint in ProgramUserMuc creates this
 * helper and calls either PrintOneItem, which ends up in PrintDataOneItem for the grid's selected
 * row, or PrintAllDataGridItems, which ends up in PrintDataAllDataGridItems for every grid row.
 * Both paths fetch each user again by ProgramUserId from App.BureauServerAPI and pass it to
 * LPPrintProgramUser. That method selects the font and passes fixed column positions to
 * PrintProgramUser, which lays out two-column rows, then single-field rows, then the comment text.
 */
using System;
using System.Collections.Generic;

using BureauServer.BusinessObjects;
using WPFUtil.DataGrid;
using Bureau.KlientDLL;

namespace Bureau
{
    public partial class ProgramUserMuc
    {
        class ProgramUserPrint : ListFormMucBase.PrintHelper
        {
            /// <summary>
            /// Construktor. Måste finnas.
            /// </summary>
            public ProgramUserPrint()
                : base()
            {
            }

            /// <summary>
            /// Skriv ut ett objekt med data. Måste finnas.
            /// Returnera true om objektet skrevs ut.
            /// </summary>
            /// <param name="selectedItem"></param>
            /// <param name="PrintInfo"></param>
            /// <returns></returns>
            protected override bool PrintDataOneItem(Object selectedItem, int PrintInfo)
            {
                // Halt om selectedItem är null. Detta kan hända om man har tom sökning + utskriftknappen ej borttagen + klickar på utskriftknappen. 
                // Sök finner då inget = selectedItem är null.
                BureauServer.BusinessObjects.ProgramUser programUser = selectedItem as BureauServer.BusinessObjects.ProgramUser;
                // Returning false means the item is not a ProgramUser, including a null item, and
                // nothing is printed for it.
                if (programUser == null)
                    return false;

                // The user is fetched again by id instead of using the grid item, so the printout
                // shows the record as the server API returns it.
                BureauServer.BusinessObjects.ProgramUser pu = App.BureauServerAPI.ProgramUsers.Get(programUser.ProgramUserId);
                LPPrintProgramUser(pu);
                return true;
            }

            /// <summary>
            /// Skriv ut datagridens alla objekt med data. Metoden LPFinishResultSet kommer att anropas av Printhelper när funktinen returnerat. Måste finnas.
            /// Returnera true om funktionen hanterade Allt. false betyder endast att hjälpfunktioner ska hantera det. LPFinishResultSet anropas ändå.
            /// </summary>
            /// <param name="dataGrid"></param>
            /// <param name="printInfo"></param>
            /// <returns></returns>
            protected override bool PrintDataAllDataGridItems(System.Windows.Controls.DataGrid dataGrid, int printInfo)
            {
                // Reads the ProgramUserId of each item in the grid's items source, so users are
                // printed in that list's order.
                List<Guid> assignments = Utilities.GetItemsSourceGuids(dataGrid, "ProgramUserId");
                foreach (Guid pUGuid in assignments)
                {
                    BureauServer.BusinessObjects.ProgramUser pU = App.BureauServerAPI.ProgramUsers.Get(pUGuid);
                    LPPrintProgramUser(pU);
                    // Separates each user from the next with a full-width line and two blank
                    // lines; the last user also gets them.
                    LPDrawLine(0, 100);
                    LPNewLine();
                    LPNewLine();
                }

                return true;
            }



            #region Private metods
            private void PrintProgramUser(ProgramUser programUser, int posLabel1, int posFld1, int posLabel2, int posFld2)
            {
                // Each two-column row puts the left label at posLabel1 and its value at posFld1,
                // truncated between posFld1 and posLabel2. It puts the right label at posLabel2
                // and its value at posFld2, truncated between posFld2 and 100. With 21, 50 and 71
                // from LPPrintProgramUser, left values get 21 to 50 and right values get 71 to
                // 100.
                this.PrintRow("Signatur:", LPTruncate(programUser.Signature, posFld1, posLabel2, Print.TruncateTypeEnum.left),
                              posLabel1, posFld1,
                              "Telefon:", LPTruncate(programUser.PhoneWork, posFld2, 100, Print.TruncateTypeEnum.left),
                              posLabel2, posFld2);
                this.PrintRow("Förnamn:", LPTruncate(programUser.FirstName, posFld1, posLabel2, Print.TruncateTypeEnum.left),
                              posLabel1, posFld1,
                              "Mobiltelefon:", LPTruncate(programUser.PhoneMobileWork, posFld2, 100, Print.TruncateTypeEnum.left),
                              posLabel2, posFld2);
                this.PrintRow("Efternamn:", LPTruncate(programUser.LastName, posFld1, posLabel2, Print.TruncateTypeEnum.left),
                              posLabel1, posFld1,
                              "Telefon hem:", LPTruncate(programUser.PhoneHome, posFld2, 100, Print.TruncateTypeEnum.left),
                              posLabel2, posFld2);
                this.PrintRow("Anställningsnummer:", LPTruncate(programUser.EmploymentNo, posFld1, posLabel2, Print.TruncateTypeEnum.left),
                              posLabel1, posFld1,
                              "Mobiltelefon privat:", LPTruncate(programUser.PhoneMobileHome, posFld2, 100, Print.TruncateTypeEnum.left),
                              posLabel2, posFld2);
                // The personal number is passed as it is, without LPTruncate, unlike the other
                // values.
                this.PrintRow("Personnummer:", programUser.DisplayPersonalNo,
                              posLabel1, posFld1,
                              "E-post:", LPTruncate(programUser.EmailWork, posFld2, 100, Print.TruncateTypeEnum.left),
                              posLabel2, posFld2);

                // These single-field rows reuse the left column's bounds, so a long value is still
                // cut at posLabel2 even though the right column is empty.
                this.PrintFieldNL("Behörighet:", LPTruncate(programUser.DisplayAccessRights, posFld1, posLabel2, Print.TruncateTypeEnum.left),
                                  posLabel1, posFld1);
                this.PrintFieldNL("Roll:", LPTruncate(programUser.DisplayRevisionRole, posFld1, posLabel2, Print.TruncateTypeEnum.left),
                                  posLabel1, posFld1);
                this.PrintFieldNL("Medlemskap:", LPTruncate(programUser.DisplayInterbranchAssociation, posFld1, posLabel2, Print.TruncateTypeEnum.left),
                                  posLabel1, posFld1);
                this.PrintFieldNL("Befattning:", LPTruncate(programUser.DisplayPostName, posFld1, posLabel2, Print.TruncateTypeEnum.left),
                                  posLabel1, posFld1);
                this.PrintFieldNL("Status:", LPTruncate(programUser.DisplayProgramUserStatus, posFld1, posLabel2, Print.TruncateTypeEnum.left),
                                  posLabel1, posFld1);
                LPNewLine();

                // ml text
                String mlText = ProgramUserMuc.ProgramUserPrint.FixEscapeCodes(programUser.Comment);
                // The comment first goes through FixEscapeCodes. It is then drawn as multi-line
                // text in 10-point Arial between 0 and 80, a narrower span than the 0 to 100 used
                // for rows and the separator line.
                LPMLDrawText(mlText, "Arial", 10, 0, 80);

                LPNewLine();

            }
            #endregion
            #region private print methods

            private void LPPrintProgramUser(ProgramUser programUser)
            {
                LPSelectFont("Arial", Print.FontFamily.Swiss, 10, false, false, false);

                // Column positions: labels at 0 and 50, values at 21 and 71.
                PrintProgramUser(programUser, 0, 21, 50, 71);
            }
            #endregion

        }

    }
}
