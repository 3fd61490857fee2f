/*
 * Bit flags for which global flora settings changed, so several changes combine into one mask.
 */
using System;

namespace ZenneDor.Flora
{
    [Flags]
    public enum FloraGlobalChangedFlags
    {
        CameraCellDistanceModifier = 1 << 0,
        CameraCellGlobalSubdivisionModifier = 1 << 1,
        ObjectGlobalDensityModifier = 1 << 2,
        ObjectGlobalDistanceModifier = 1 << 3
    }
}
