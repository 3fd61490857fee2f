/*
 * Holds one private static TMP_LineInfo field, shared by every instance of the class.
 */
namespace TMPro
{
    public class TMP_ResourceManager
    {
        private static TMP_LineInfo s_TextSettings;
    }
}
