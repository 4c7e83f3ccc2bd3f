/*
 * Holds COM failure codes as a signed int enum. Each hex literal is larger than int.MaxValue, so
 * the unchecked cast wraps it to the negative int with the same bits.
 */
namespace Bureau.COMServer
{
    public enum ErrorEnum{
        #region System errors
        Pending = unchecked((int)0x8000000A),
        NotImpl = unchecked((int)0x80004001),
        NoInterface = unchecked((int)0x80004002),
        Pointer = unchecked((int)0x80004003),
        Abort = unchecked((int)0x80004004),
        Fail = unchecked((int)0x80004005),
        AccessDenied = unchecked((int)0x80070005),
        Handle = unchecked((int)0x80070006),
        OutOfMemory = unchecked((int)0x8007000E),
        InvalidArg = unchecked((int)0x80070057),
        Unexpected = unchecked((int)0x8000FFFF),
        #endregion
    }
}
