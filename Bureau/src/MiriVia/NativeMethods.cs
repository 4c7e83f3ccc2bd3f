namespace MiriVia
{
    /// <summary>
    /// The HRESULTs the COM server's methods give back to their COM callers.
    /// </summary>
    internal static class NativeMethods
    {
        public const uint S_OK = 0x00000000;
        public const uint E_ACCESSDENIED = 0x80070005;
        public const uint E_INVALIDARG = 0x80070057;
    }
}
