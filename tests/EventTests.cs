/*
 * Exercises the persistent event handlers. Each test passes yaml texts to Start, builds a fresh
 * event system with System, calls the game's event methods, and checks the active event names, the
 * created ZDOs and the printed Output.
 */
using ExpandWorldData.PersistentEvents;
using HarmonyLib;
using UnityEngine;
using Xunit;

public class EventTests : World
{
    /// <summary>
    /// Raid needs the boss key, is blocked by peace and lasts 30 s. It places 2 to 4 Tent objects
    /// within 20 of the centre, each carrying the camp data.
    /// </summary>
    private const string Raid = """
        - name: raid
          maxDuration: 30
          biome: Meadows, plains
          minAltitude: 10
          requiredGlobalKeys: ["boss"]
          forbiddenGlobalKeys: ["peace"]
          startMessage: Raid!
          endMessage: Calm.
          startCommands: ["say start"]
          endCommands: ["say end"]
          objects:
          - prefabs: [Tent]
            minCount: 2
            maxCount: 4
            maxDistance: 20
            data: camp
        """;

    /// <summary>
    /// Awake runs the handler that installs the loaded events, and Load restores the saved names,
    /// which the AfterLoad handler then relinks.
    /// </summary>
    private static PersistentEventSystem System(params string[] saved)
    {
        new PersistentEventSystem().Awake();
        PersistentEventSystem.instance.Load(saved.ToList());
        return PersistentEventSystem.instance;
    }

    private static string[] Active() => PersistentEventSystem.instance.m_activeEvents.Select(active => active.name).ToArray();

    [Fact]
    public void LoadsEnabledEventsAndWritesThemBack()
    {
        // storm keeps only Swamp of its biomes, and off is dropped because it is disabled, leaving
        // one event.
        Start(events: """
            - name: storm
              biome: Swamp, Lava
              minAltitude: 5
              graphicalEffects: Smoke
              objects:
              - prefabs: [Rock]
                water: Sometimes
            - name: off
              enabled: false
            """);
        PersistentEventSystem.PersistentEvent storm = Assert.Single(System().m_events);
        PersistentEventYaml data = PersistentEventLoader.ToData(storm);
        // Writing back rebuilds the biome text from the flags, and minAltitude 5 survives the
        // round trip.
        Assert.Equal(("storm", "Swamp", 5f, 970f), (data.name, data.biome, data.minAltitude, data.maxAltitude));
        Assert.Single(data.objects);
        string output = Output.ToString();
        Assert.Contains("persistent_events.yaml: Invalid biome Lava", output);
        Assert.Contains("persistent_events.yaml: Invalid graphicalEffects Smoke", output);
        Assert.Contains("persistent_events.yaml: Invalid water rule Sometimes", output);
    }

    [Fact]
    public void StartNeedsTheKeysAndAnnouncesItself()
    {
        Start(events: Raid);
        PersistentEventSystem system = System();
        // Without the boss key, BeforeStart cancels the start.
        system.RPC_RequestStartEvent(0L, "raid");
        Assert.Empty(Active());
        ZoneSystem.instance.m_globalKeys.Add("boss");
        system.RPC_RequestStartEvent(0L, "raid");
        Assert.Equal(["raid"], Active());
        // Announce prints the message before running the commands.
        Assert.Contains("Message: Raid!\nCommand: say start\n", Output.ToString());
        ZoneSystem.instance.m_globalKeys.Add("peace");
        // peace now forbids the raid, so the list keeps its one entry.
        system.RPC_RequestStartEvent(0L, "raid");
        Assert.Single(Active());
    }

    [Fact]
    public void EndIsAnnouncedOnceAcrossPeers()
    {
        // A second peer makes each list update run twice.
        ZNet.instance.m_peers.Add(2L);
        ZoneSystem.instance.m_globalKeys.Add("boss");
        Start(events: Raid);
        PersistentEventSystem system = System();
        system.RPC_RequestStartEvent(0L, "raid");
        // After 29 of 30 seconds, 1 s is left, so the event still runs.
        Time.deltaTime = 29f;
        system.Update();
        Assert.DoesNotContain("Calm.", Output.ToString());
        Time.deltaTime = 2f;
        // This step drops timeLeft to -1 and ends the raid, and the next Update has nothing left
        // to end.
        system.Update();
        system.Update();
        Assert.Empty(Active());
        // Splitting on the end announcement gives two pieces only if it was printed exactly once,
        // despite two peers and two updates.
        Assert.Equal(2, Output.ToString().Split("Message: Calm.\nCommand: say end\n").Length);
    }

    [Fact]
    public void RandomEventsRollOncePerInterval()
    {
        Start(events: """
            - name: sure
              customChance: 100
              customInterval: 10
            - name: never
              customChance: 0
              customInterval: 10
            """);
        PersistentEventSystem system = System();
        Time.deltaTime = 6f;
        // The timer reads 6 of 10, so nothing is rolled yet.
        system.Update();
        Assert.Empty(Active());
        // The timer reaches 12. sure rolls under 100 and starts, while never would need a roll
        // under 0 and does not start.
        system.Update();
        Assert.Equal(["sure"], Active());
        // The timer now reads 8, so sure is not started a second time.
        system.Update();
        Assert.Equal(["sure"], Active());
    }

    [Fact]
    public void EventObjectsCarryTheirData()
    {
        ZoneSystem.instance.m_globalKeys.Add("boss");
        // The appended text adds a Rock object to raid's list with data "missing", which warns at
        // load. Rock is never registered, so its settings create nothing.
        Start(events: Raid + "\n  - prefabs: [Rock]\n    data: missing", data: """
            - name: camp
              ints: { level: 2 }
              strings: { owner: bandits }
            """);
        Assert.Contains("persistent_events.yaml: Missing data entry missing", Output.ToString());
        // Tent is registered only after loading, which works because CreateObjects looks prefabs
        // up when the event starts.
        ZNetScene.instance.m_prefabs["Tent"] = new("Tent");
        System().RPC_RequestStartEvent(0L, "raid");
        List<ZDO> tents = ZDOMan.instance.m_objects;
        Assert.InRange(tents.Count, 2, 4);
        Assert.All(tents, tent =>
        {
            Assert.Equal("Tent".GetStableHashCode(), tent.GetPrefab());
            // The event starts at the origin, so a distance of at most 20 bounds x² + z² by 400,
            // with a little slack for rounding.
            Assert.InRange(tent.m_position.x * tent.m_position.x + tent.m_position.z * tent.m_position.z, 0f, 400.01f);
            Assert.Equal(2, tent.GetInt("level".GetStableHashCode()));
            Assert.Equal("bandits", tent.m_values["owner".GetStableHashCode()]);
        });
    }

    [Fact]
    public void ActiveEventsAreRelinkedOnServerAndClient()
    {
        Start(events: Raid);
        // On load, gone has no event and is removed, and raid is relinked to the very event object
        // that was loaded.
        PersistentEventSystem system = System("raid", "gone");
        Assert.Equal(["raid"], Active());
        Assert.Same(PersistentEventManager.Events[0], system.m_activeEvents[0].definition);

        ZNet.instance.m_isServer = false;
        Start(events: Raid);
        system = System();
        // On a client, receiving the list relinks the events in the same way.
        system.RPC_UpdateClientEventsList(0L, ["gone", "raid"]);
        Assert.Equal(["raid"], Active());
        Assert.Same(PersistentEventManager.Events[0], system.m_activeEvents[0].definition);
    }

    private static string[] Patched()
    {
        // Collects the prefix and postfix names on every public method of the event system and on
        // ObjectSpawnSettings.Create, in sorted order.
        return typeof(PersistentEventSystem).GetMethods().Append(typeof(PersistentEventSystem.ObjectSpawnSettings).GetMethod("Create")!)
            .SelectMany(method => Harmony.GetPatchInfo(method) is Patches info ? info.Prefixes.Concat(info.Postfixes) : [])
            .Select(patch => patch.PatchMethod.Name).Order().ToArray();
    }

    [Fact]
    public void HandlersFollowDataAndRole()
    {
        Start();
        // With no events file, no handlers are patched.
        Assert.Empty(Patched());
        Start(events: Raid);
        Assert.Equal(["AfterListUpdate", "AfterLoad", "AfterStart", "Awake", "BeforeStart", "CreateObjects", "RollRandomEvents"], Patched());
        ZNet.instance.m_isServer = false;
        Start(events: Raid);
        // A client gets only Awake and the relink after a received list.
        Assert.Equal(["AfterClientUpdate", "Awake"], Patched());
    }
}
