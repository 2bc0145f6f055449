// Plays BepInEx and the game: sets a world up from the stand-ins, starts the plugin and drives
// the spawn and event systems from commands on standard input. Usage: Example CONFIG_FOLDER
using BepInEx;
using ExpandWorldData;
using UnityEngine;

// The first argument is the folder that data.yaml, spawns.yaml and persistent_events.yaml are read
// from when the start command runs.
Paths.ConfigPath = args[0];
List<string> saved = new();
int shown = 0;
for (string? line; (line = Console.ReadLine()) is not null;)
{
    string[] word = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (word.Length == 0)
        continue;
    // Reads word i as x and word i + 1 as z, with y at 0, so "object Tent 10 -5" places a Tent
    // record at (10, 0, -5).
    Vector3 At(int i) => new(float.Parse(word[i]), 0f, float.Parse(word[i + 1]));
    switch (word[0])
    {
        case "prefab": ZNetScene.instance.m_prefabs[word[1]] = new GameObject(word[1]); break;
        case "location": ZoneSystem.instance.m_locationNames.Add(word[1]); break;
        case "key": ZoneSystem.instance.m_globalKeys.Add(word[1]); break;
        case "env": EnvMan.instance.m_currentEnv = word[1]; break;
        case "object": ZDOMan.instance.CreateNewZDO(At(2), word[1].GetStableHashCode()); break;
        case "proxy":
            // Creates a LocationProxy record whose s_location value holds the hash of the named
            // location.
            ZDOMan.instance.CreateNewZDO(At(2), "LocationProxy".GetStableHashCode()).Set(ZDOVars.s_location, word[1].GetStableHashCode());
            break;
        case "client": ZNet.instance.m_isServer = false; break;
        case "saved": saved.Add(word[1]); break;
        // The prefab, location, key and saved commands must come before this. The loaders look
        // prefabs up once, and the saved names are restored against the events just loaded.
        case "start":
            new Plugin().Awake();
            new PersistentEventSystem().Awake();
            PersistentEventSystem.instance.Load(saved);
            break;
        case "spawn":
            // Prints every spawner and marks the ones that the patched checks let through at the
            // point.
            List<SpawnSystem.SpawnData> spawned = SpawnSystem.instance.UpdateSpawnList(At(1));
            foreach (SpawnSystem.SpawnData spawn in SpawnSystem.instance.m_spawners)
                Console.WriteLine($"{spawn.m_name}: {(spawned.Contains(spawn) ? "spawned" : "not spawned")}");
            break;
        case "event": PersistentEventSystem.instance.RPC_RequestStartEvent(0L, word[1]); break;
        case "tick":
            Time.deltaTime = float.Parse(word[1]);
            PersistentEventSystem.instance.Update();
            break;
        case "events":
            foreach (PersistentEventSystem.ActiveEvent active in PersistentEventSystem.instance.m_activeEvents)
                Console.WriteLine($"Active: {active.name}, {(active.definition is null ? "no definition" : "defined")}, {active.timeLeft:0.#} s left");
            break;
        // Replaces the active events with the listed names, as a client does when it receives the
        // server's list.
        case "receive": PersistentEventSystem.instance.RPC_UpdateClientEventsList(0L, word.Skip(1).ToList()); break;
        default: Console.WriteLine("Unknown command: " + word[0]); break;
    }
    // shown counts the records already printed, so each command prints only the ones it created.
    foreach (ZDO zdo in ZDOMan.instance.m_objects.Skip(shown))
    {
        // Recovers a prefab name by matching hashes against the registered prefabs. An
        // unregistered prefab, such as LocationProxy unless it was added, prints as its number.
        string name = ZNetScene.instance.m_prefabs.Keys.FirstOrDefault(prefab => prefab.GetStableHashCode() == zdo.m_prefab) ?? zdo.m_prefab.ToString();
        Console.WriteLine($"Created: {name} at {zdo.m_position} {string.Join(", ", zdo.m_values.Values)}");
    }
    shown = ZDOMan.instance.m_objects.Count;
}
