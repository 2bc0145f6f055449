// Stand-in for the game's spawn system: a list of spawners and the plain key, environment and
// spawn point checks that the mod patches. It spawns nothing; it reports which spawners would.
using System.Runtime.CompilerServices;
using UnityEngine;

public class SpawnSystem
{
    public static SpawnSystem instance = new();
    public readonly List<SpawnData> m_spawners = new();

    public class SpawnData
    {
        public string m_name = "";
        public GameObject m_prefab;
        public string m_requiredGlobalKey = "";
        public List<string> m_requiredEnvironments = new();
    }

    /// <summary>Returns the spawners that spawn at the point.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public List<SpawnData> UpdateSpawnList(Vector3 point)
    {
        List<SpawnData> spawned = new();
        foreach (SpawnData spawn in m_spawners)
        {
            string key = spawn.m_requiredGlobalKey;
            List<string> environments = spawn.m_requiredEnvironments;
            if ((key == "" || ZoneSystem.instance.GetGlobalKey(key))
                && (environments.Count == 0 || EnvMan.instance.IsEnvironment(environments))
                && IsSpawnPointGood(spawn, point))
                spawned.Add(spawn);
        }
        return spawned;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool IsSpawnPointGood(SpawnData spawn, Vector3 spawnPoint) => true;
}
