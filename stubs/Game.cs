// Stand-ins for the game's world: object records (ZDOs), zones, keys, environments, prefabs,
// the network role, the message hud and the console. They hold state and do nothing else.
using UnityEngine;

public static class StringExtensionMethods
{
    /// <summary>A hash that is the same in every run (FNV-1a).</summary>
    public static int GetStableHashCode(this string text)
    {
        uint hash = 2166136261;
        foreach (char c in text)
            hash = (hash ^ c) * 16777619;
        return (int)hash;
    }
}

public class ZDO
{
    public Vector3 m_position;
    public int m_prefab;
    public readonly Dictionary<int, object> m_values = new();

    public int GetPrefab() => m_prefab;

    public int GetInt(int hash) => m_values.TryGetValue(hash, out object value) && value is int number ? number : 0;

    public void Set(int hash, object value) => m_values[hash] = value;
}

public static class ZDOVars
{
    public static readonly int s_location = "location".GetStableHashCode();
}

public readonly record struct Vector2s(int x, int y);

public class ZDOMan
{
    public static ZDOMan instance = new();
    public readonly List<ZDO> m_objects = new();

    public ZDO CreateNewZDO(Vector3 position, int prefab)
    {
        ZDO zdo = new() { m_position = position, m_prefab = prefab };
        m_objects.Add(zdo);
        return zdo;
    }

    /// <summary>Adds the ZDOs of a zone, once for each zone that visited has not seen yet.</summary>
    public void FindObjects(Vector2s zone, List<ZDO> objects, HashSet<ZoneSystem.SectorIndex> visited)
    {
        if (visited.Add(new ZoneSystem.SectorIndex(zone.x, zone.y)))
            objects.AddRange(m_objects.Where(zdo => ZoneSystem.GetZone(zdo.m_position) == zone));
    }
}

public class ZoneSystem
{
    public static ZoneSystem instance = new();
    public float m_waterLevel = 30f;
    public readonly HashSet<string> m_globalKeys = new();
    public readonly HashSet<string> m_locationNames = new();

    public readonly record struct SectorIndex(int x, int y);

    public bool GetGlobalKey(string name) => m_globalKeys.Contains(name);

    /// <summary>Zones are 64 units wide, zone 0 centred on the origin.</summary>
    public static Vector2s GetZone(Vector3 point) => new((int)MathF.Floor((point.x + 32f) / 64f), (int)MathF.Floor((point.z + 32f) / 64f));
}

public class EnvMan
{
    public static EnvMan instance = new();
    public string m_currentEnv = "Clear";

    public bool IsEnvironment(string name) => name == m_currentEnv;

    public bool IsEnvironment(List<string> names) => names.Contains(m_currentEnv);
}

public class ZNet
{
    public static ZNet instance = new();
    public bool m_isServer = true;
    /// <summary>The connected players, by id.</summary>
    public List<long> m_peers = new() { 1L };

    public bool IsServer() => m_isServer;
}

public class ZNetScene
{
    public static ZNetScene instance = new();
    public readonly Dictionary<string, GameObject> m_prefabs = new();

    public GameObject GetPrefab(string name) => m_prefabs.GetValueOrDefault(name);
}

public class Heightmap
{
    [Flags]
    public enum Biome { None = 0, Meadows = 1, Swamp = 2, Mountain = 4, BlackForest = 8, Plains = 16, Ocean = 32 }
}

public class MessageHud
{
    public static MessageHud instance = new();

    public void MessageAll(string text) => Console.WriteLine("Message: " + text);
}

public class Terminal
{
    public static Terminal instance = new();

    public void TryRunCommand(string command) => Console.WriteLine("Command: " + command);
}
