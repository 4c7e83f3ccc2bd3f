/*
 * Destroy passes a 16-byte native CPOrgNo to Module1.czj for cleanup.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct CPOrgNo
{
    [SpecialName]
    public unsafe static void Destroy(CPOrgNo* A_0)
    {
        Module1.czj(A_0);
    }
}
