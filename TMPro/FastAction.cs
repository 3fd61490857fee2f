namespace TMPro
{
    /// <summary>
    /// Plain type held by TMP_MeshInfo and TMP_TextUtilities; nothing calls a member of it.
    /// </summary>
    public class FastAction
    {
    }

    /// <summary>
    /// Plain type held by TMP_MeshInfo and TMP_TextUtilities; nothing calls a member of it.
    /// </summary>
    public class FastAction<T>
    {
    }
}
