/*
 * get_zero ignores both its text and characters arguments and simply returns the static
 * k_ZeroOffset value as a bool.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace TMPro
{
    [StructLayout(LayoutKind.Sequential)]
    public partial struct TMP_Offset
    {
        public static bool get_zero(string text, ref List<char> characters)
        {
            return k_ZeroOffset;
        }
    }
}
