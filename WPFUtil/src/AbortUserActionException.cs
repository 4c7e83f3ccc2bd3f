/*
 * Writes the given thrower name to the trace output whenever one of these exceptions is
 * constructed.
 */
using System;
using Util.Diagnostics;

namespace WPFUtil {
    #region AbortUserActionException

    public class AbortUserActionException : Exception {
        public AbortUserActionException(string thrower) {
            Trace.Write("AbortUserActionException: " + thrower);
        }
    }

    #endregion
}
