/*
 * Gives TMP_Offset a private static read-only flag held at false.
 */
namespace TMPro
{
    public partial struct TMP_Offset
    {
        private static readonly bool k_ZeroOffset = false;
    }
}
