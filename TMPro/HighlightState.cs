/*
 * Inverts the result of op_Equality for a uint, giving 1 when it returns 0, else 0.
 */
using UnityEngine;
using System.Runtime.InteropServices;

namespace TMPro
{
    [StructLayout(LayoutKind.Sequential)]
    public partial struct HighlightState
    {

        public static uint op_Inequality(uint lhs)
        {
            return op_Equality(lhs) == 0 ? 1u : 0u;
        }
    }
}
