namespace TMPro
{
    public partial struct HighlightState
    {
        /// <summary>
        /// Returns 1 when lhs is the default (zero) state and 0 otherwise.
        /// </summary>
        public static uint op_Equality(uint lhs)
        {
            return lhs == 0 ? 1u : 0u;
        }
    }
}
