using System;
using UnityEngine;


namespace TMPro
{
    /// <summary>
    /// Global settings for TextMeshPro.
    /// </summary>
    [Serializable]
    public class TMP_Settings : ScriptableObject
    {


        /// <summary>
        /// Both arguments are ignored, and every call returns the fixed value 1.4.
        /// </summary>
        public static float get_version(int index, char separator)
        {
            return 1.4f;
        }
    }
}
