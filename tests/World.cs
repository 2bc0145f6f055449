/*
 * Gives each test fresh singletons and captured console output. Start writes all three config
 * files into a new temp folder and runs Awake, and the helpers place objects and read the spawn
 * list.
 */
using BepInEx;
using ExpandWorldData;
using HarmonyLib;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>A fresh world for each test; Start unpatches and starts the plugin on the given config files.</summary>
public abstract class World : IDisposable
{
    private readonly TextWriter original = Console.Out;
    /// <summary>
    /// Tests search this for load warnings.
    /// </summary>
    protected readonly StringWriter Output = new();

    protected World()
    {
        ZoneSystem.instance = new();
        ZDOMan.instance = new();
        ZNetScene.instance = new();
        EnvMan.instance = new();
        ZNet.instance = new();
        SpawnSystem.instance = new();
        Console.SetOut(Output);
    }

    public void Dispose() => Console.SetOut(original);

    protected void Start(string spawns = "", string events = "", string data = "")
    {
        // UnpatchAll with no id removes every Harmony patch in the process before Awake runs
        // again.
        new Harmony("tests").UnpatchAll();
        Paths.ConfigPath = Directory.CreateTempSubdirectory().FullName;
        File.WriteAllText(Path.Combine(Paths.ConfigPath, "spawns.yaml"), spawns);
        File.WriteAllText(Path.Combine(Paths.ConfigPath, "persistent_events.yaml"), events);
        File.WriteAllText(Path.Combine(Paths.ConfigPath, "data.yaml"), data);
        new Plugin().Awake();
    }

    protected static string Spawned(float x = 0f, float z = 0f) =>
        string.Join(",", SpawnSystem.instance.UpdateSpawnList(new Vector3(x, 0f, z)).Select(spawn => spawn.m_name));

    /// <summary>
    /// y follows z and defaults to 0.
    /// </summary>
    protected static ZDO Add(string prefab, float x, float z, float y = 0f) =>
        ZDOMan.instance.CreateNewZDO(new Vector3(x, y, z), prefab.GetStableHashCode());
}
