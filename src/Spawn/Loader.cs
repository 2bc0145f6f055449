/*
 * Reads spawns.yaml and adds one spawner per entry to SpawnSystem.instance, resolving the prefab
 * by name right then, so prefabs must be registered first. Each spawner's conditions are built
 * once and stored by spawner only when they are not empty. The location and object lookups are
 * refreshed after all entries. m_spawners is never cleared, so a second load appends to it.
 */
using System.Collections.Generic;
using System.IO;
using ExpandWorldData.Service;

namespace ExpandWorldData.Spawn;

/// <summary>Loads spawns.yaml into the spawn system and keeps each spawner's requirements.</summary>
public static class Loader
{
    public static Dictionary<SpawnSystem.SpawnData, Spawn.Requirements> Requirements = new();

    public static void Load(string file)
    {
        Requirements.Clear();
        string fileName = Path.GetFileName(file);
        foreach (Data data in Helper.Read<List<Data>>(file) ?? new())
        {
            SpawnSystem.SpawnData spawn = new()
            {
                m_name = data.name == "" ? data.prefab : data.name,
                m_prefab = ZNetScene.instance.GetPrefab(data.prefab),
            };
            SpawnSystem.instance.m_spawners.Add(spawn);
            Spawn.Requirements requirements = Spawn.Requirements.Create(data, fileName, StringList.ToRows(data.requiredGlobalKeys), StringList.ToRows(data.requiredEnvironments));
            if (!requirements.IsEmpty)
                Requirements[spawn] = requirements;
        }
        Spawn.Requirements.RefreshLocations();
        Spawn.Requirements.RefreshObjects();
    }
}
