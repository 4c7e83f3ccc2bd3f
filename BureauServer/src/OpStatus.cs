/*
 * Carries the outcome of a business-layer operation: an error code with user text and optional
 * debug text, or a success message. All values are fixed at construction and read-only afterwards.
 * IsOK and ToString decide from the code alone, and the error text is shown only for Unknown.
 */
using Util;
using Util.DataTypeExtension;
using Util.Diagnostics;

namespace BureauServer
{
	/// <summary>
	/// Statusobjekt för BLL-funktioner som returnerar status
	/// </summary>
	public class OpStatus
	{
		public enum eErrorCode
		{
			NoError = 0,
         Unknown,
         Referenced,
         Cancelled,
         SaveButNoListUpdate
		}

      private eErrorCode _errorCode;
      private string _opCompletedMessage;
      private string _errorText;
      private string _debugErrorText;


      public OpStatus()
      {
         _errorCode = eErrorCode.NoError;
      }

      public OpStatus(string opCompletedMessage)
      {
         _errorCode = eErrorCode.NoError;
         _opCompletedMessage = opCompletedMessage;
      }

      public OpStatus(eErrorCode errorCode, string errorText)
      {
         _errorCode = errorCode;
         _errorText = errorText;
      }
      public OpStatus(eErrorCode errorCode, string errorText, string debugErrorText)
		{
         _errorCode = errorCode;
         _errorText = errorText;
         _debugErrorText = debugErrorText;
         // Only this constructor writes a trace line; the other constructors record silently.
         Trace.Write("new OpStatus(" + errorCode.ToString() + ": " + errorText + ")");
      }

      public bool IsOK
      {
         get
         {
            return this.ErrorCode == eErrorCode.NoError;
         }
      }

      /// <summary>
      /// Because of the Conditional attribute, calls to this method are dropped in builds without
      /// DEBUG; in debug builds it appends the debug text under a [Debug] heading after two blank
      /// lines.
      /// </summary>
      [System.Diagnostics.Conditional("DEBUG")]
      public void Debug_AppendExtraErrorText(ref string s)
      {
         if (!this.DebugErrorText.IsEmpty())
         {
            s += "\r\n\r\n[Debug]\r\n" + this.DebugErrorText;
         }
      }

      public override string ToString()
      {
         // Only Unknown exposes ErrorText; Referenced, Cancelled and SaveButNoListUpdate all fall
         // to the generic Swedish "unknown error" text.
         switch (this.ErrorCode)
         {
            case eErrorCode.NoError:
               return "OK";

            case eErrorCode.Unknown:
               return this.ErrorText;

            default:
               return "Okänt fel.";
         }
      }

      public eErrorCode ErrorCode
      {
        get { return _errorCode; }
      }

      public string OpCompletedMessage
      {
         get { return _opCompletedMessage; }
      }

      public string ErrorText
      {
        get { return _errorText; }
      }


      public string DebugErrorText
      {
        get { return _debugErrorText; }
      }


   }
}
