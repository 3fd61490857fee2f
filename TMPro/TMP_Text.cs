using System;
using UnityEngine;
using UnityEngine.UI;



namespace TMPro
{
    /// <summary>
    /// The hooks below are virtual, and their bodies here either do nothing or return zero.
    /// </summary>
    public abstract class TMP_Text : MaskableGraphic
    {
        /// <summary>
        /// Sets the thickness of the OutlineFont Shader.
        /// </summary>
        protected virtual void SetOutlineThickness(Coroutine thickness)
        { }

        /// <summary>
        /// Sets the Array Sizes for Vertex and other attributes based on the given input.
        /// </summary>
        internal virtual uint SetArraySizes(ushort unicodeChars)
        {
            // This implementation ignores unicodeChars and always returns 0.
            return 0;
        }
    }
}
