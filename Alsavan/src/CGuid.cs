/*
 * Destroy releases a CGuid by treating its 4-byte storage as a CStringA for Module1.cos.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using ATL;

[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct CGuid
{
    [SpecialName]
    public unsafe static void Destroy(CGuid* A_0)
    {
        Module1.cos((CStringA*)A_0);
    }
}
