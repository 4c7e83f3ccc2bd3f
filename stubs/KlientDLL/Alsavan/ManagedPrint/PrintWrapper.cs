// Stand-in for the native client DLL: its print engine (printer, PDF and Excel output), which Bureau's Print derives from.
// Printing runs in the native DLL, which can't be had here: InitPrintData answers false, so nothing is printed.
namespace Alsavan.ManagedPrint
{
    public class PrintWrapper
    {
        /// <summary>
        /// Called back for each page while printing; Bureau's print classes draw their data here.
        /// </summary>
        public virtual bool PrintData(int printInfo) { return false; }

        public bool InitPrintData(string settings, int outputDevice, bool printPreview) { return false; }
        public void DoPrintLP(string title) { }
        public void DoPrintTableReport(string settings, string fields, string data, int outputDevice, bool printPreview, string title) { }
        public void DoPrinterSettings() { }
        public void SaveToPDF(string defaultDir, string defaultFileName, string data, bool ePost) { }
        public void SaveToPDF(string fileName, string data) { }
        public void LPLeft(int relPos, string str) { }
        public void LPRight(int relPos, string str) { }
        public void LPRightAmt(int xRelCoord, string value) { }
        public void LPNewLine() { }
        public void LPNewPage() { }
        public void LPNeededLines(int noOfLines) { }
        public void LPSelectFont(string fontName, int fontFamily, int height, bool bold, bool italic, bool underline) { }
        public void LPMLDrawText(string text, string fontName, int fontHeight, int relLeft, int relRight, bool bold, bool italic, bool underline) { }
        public void LPDrawLine(int xRelCoordStart, int xRelCoordEnd) { }
        public void LPTable(string settings, string fields, string data) { }
        /// <summary>
        /// Cuts text to the width between the two coordinates; without the native font metrics the text stays whole.
        /// </summary>
        public string LPTruncate(string text, int xRelCoord1, int xRelCoord2, int truncType) { return text; }
    }
}
