/*
 * Runs once at start. It points Log at the plugin's logger before any loading so that load
 * warnings are printed, then loads data.yaml, spawns.yaml and persistent_events.yaml from the
 * config folder. It then patches the spawn system and hands the event patching to Patcher.
 * data.yaml comes before the events because event objects look up their data entries while
 * loading, and that is when a missing entry is warned about.
 */
using System.IO;
using BepInEx;
using ExpandWorldData.PersistentEvents;
using ExpandWorldData.Service;
using ExpandWorldData.Spawn;
using HarmonyLib;

namespace ExpandWorldData;

/// <summary>The start: loads the config files and applies the patches.</summary>
[BepInPlugin(Id, "Spawn conditions", "1.0.0")]
public class Plugin : BaseUnityPlugin
{
    public const string Id = "mod.spawn_conditions";

    public void Awake()
    {
        Log.Source = Logger;
        Harmony harmony = new(Id);
        global::Data.DataHelper.Load(Path.Combine(Paths.ConfigPath, "data.yaml"));
        Loader.Load(Path.Combine(Paths.ConfigPath, "spawns.yaml"));
        PersistentEventManager.Load(Path.Combine(Paths.ConfigPath, "persistent_events.yaml"));

        // The key and environment checks live in UpdateSpawnList, so both transpilers target it;
        // the location and object checks follow IsSpawnPointGood as postfixes.
        harmony.Patch(AccessTools.Method(typeof(SpawnSystem), nameof(SpawnSystem.UpdateSpawnList)), transpiler: new HarmonyMethod(typeof(Requirements), nameof(Requirements.TranspileKeys)));
        harmony.Patch(AccessTools.Method(typeof(SpawnSystem), nameof(SpawnSystem.UpdateSpawnList)), transpiler: new HarmonyMethod(typeof(Requirements), nameof(Requirements.TranspileEnvironments)));
        Patches.Postfix(harmony, true, typeof(SpawnSystem), nameof(SpawnSystem.IsSpawnPointGood), typeof(Requirements), nameof(Requirements.CheckLocations), Priority.Normal);
        Patches.Postfix(harmony, true, typeof(SpawnSystem), nameof(SpawnSystem.IsSpawnPointGood), typeof(Requirements), nameof(Requirements.CheckObjects), Priority.Normal);
        Patcher.Patch(harmony);
    }
}
