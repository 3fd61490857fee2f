/*
 * Distinguishes two terrain sources for flora: a Unity terrain or an external map.
 */
namespace ZenneDor.Flora
{
    public enum FloraTerrainType
    {
        UnityTerrain,
        ExternalMap
    }
}
