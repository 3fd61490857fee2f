namespace TMPro
{
    /// <summary>
    /// TMP_Text utility functions.
    /// </summary>
    public static class TMP_TextUtilities
    {
        /// <summary>
        /// A single static value is shared by every caller of these utility functions.
        /// </summary>
        private static FastAction<bool> m_rectWorldCorners;
    }
}
