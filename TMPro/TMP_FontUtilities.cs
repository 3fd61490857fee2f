/*
 * Declares a static utility class holding one private static RichTextTagAttribute array.
 */
namespace TMPro
{
    public static class TMP_FontUtilities
    {
        private static RichTextTagAttribute[] k_searchedFontAssets;
    }
}
