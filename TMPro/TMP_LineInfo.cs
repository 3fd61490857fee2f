namespace TMPro
{
    /// <summary>
    /// Plain type held by TMP_ResourceManager; nothing calls a member of it.
    /// </summary>
    public class TMP_LineInfo
    {
    }
}
