/*
 * Copy-constructs a 16-byte native value through Module1.bls and skips the call when the
 * destination pointer is null.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct CInt
{
    [SpecialName]
    public unsafe static void CopyConstruct(CInt* A_0, CInt* A_1)
    {
        if (A_0 != null)
        {
            Module1.bls(A_0, A_1);
        }
    }
}
