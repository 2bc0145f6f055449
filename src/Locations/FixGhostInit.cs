namespace ExpandWorldData.Locations;

public static class FixGhostInit
{
    /// <summary>ZDO key under which a location proxy may hold the hash of a reference location.</summary>
    public static readonly int ReferenceHash = "location_reference".GetStableHashCode();
}
