namespace TMPro
{
    /// <summary>
    /// Plain type held by TMP_FontUtilities; nothing calls a member of it.
    /// </summary>
    public class RichTextTagAttribute
    {
    }
}
