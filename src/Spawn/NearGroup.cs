using System.Collections.Generic;
using System.Linq;
using ExpandWorldData.Service;

namespace ExpandWorldData.Spawn;

/// <summary>Locations or objects, by hash, that must lie within a distance.</summary>
public class NearGroup(DistanceGroup group, bool locations)
{
    public float Distance = group.Distance;
    public bool Locations = locations;
    public HashSet<int> Hashes = new();
    private readonly List<string> Names = group.Names;

    /// <summary>Keeps the hashes of the names that the world knows.</summary>
    public void Refresh()
    {
        IEnumerable<string> known = Locations
            ? Names.Where(ZoneSystem.instance.m_locationNames.Contains)
            : Names.Where(name => ZNetScene.instance.GetPrefab(name));
        Hashes = known.Select(name => name.GetStableHashCode()).ToHashSet();
    }
}
