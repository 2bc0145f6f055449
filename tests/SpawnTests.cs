/*
 * Checks how spawns.yaml requirements filter the spawn list. Each test writes a config through
 * World.Start, then changes global keys, the environment or nearby objects, and compares the names
 * Spawned returns. Names inside one string are alternatives, but every string in a list must
 * match.
 */
using ExpandWorldData.Locations;
using ExpandWorldData.Spawn;
using Xunit;

public class SpawnTests : World
{
    [Fact]
    public void KeysNeedEveryRowAndBlockOnForbidden()
    {
        Start("""
            - name: Wolf
              requiredGlobalKeys: ["a, b", "c"]
            - name: Bear
              forbiddenGlobalKeys: ["peace"]
            - name: Deer
            """);
        Assert.Equal("Bear,Deer", Spawned());
        ZoneSystem.instance.m_globalKeys.Add("b");
        // "b" satisfies the row "a, b", but "c" is still missing, so Wolf stays out.
        Assert.Equal("Bear,Deer", Spawned());
        ZoneSystem.instance.m_globalKeys.Add("c");
        Assert.Equal("Wolf,Bear,Deer", Spawned());
        ZoneSystem.instance.m_globalKeys.Add("peace");
        // "peace" blocks only Bear, and the rest keep file order.
        Assert.Equal("Wolf,Deer", Spawned());
    }

    [Fact]
    public void EnvironmentsFollowTheCurrentOne()
    {
        Start("""
            - name: Troll
              requiredEnvironments: ["Rain, Fog"]
            - name: Deer
              forbiddenEnvironments: ["Storm"]
            """);
        Assert.Equal("Deer", Spawned());
        EnvMan.instance.m_currentEnv = "Fog";
        Assert.Equal("Troll,Deer", Spawned());
        EnvMan.instance.m_currentEnv = "Storm";
        // Storm fails Troll's Rain/Fog row and is forbidden for Deer.
        Assert.Equal("", Spawned());
    }

    [Fact]
    public void LocationsCountWithinTheirDistanceOnTheGround()
    {
        ZoneSystem.instance.m_locationNames.UnionWith(["Ruins", "Tower", "Camp"]);
        Start("""
            - name: Ghost
              requiredLocations: ["Ruins 50"]
              forbiddenLocations: ["Camp 30"]
            - name: Lost
              requiredLocations: ["Nowhere 1000"]
            """);
        // The proxy sits 500 up but counts at distance 40, so height is ignored.
        Add("LocationProxy", 40f, 0f, 500f).Set(ZDOVars.s_location, "Ruins".GetStableHashCode());
        Assert.Equal("Ghost", Spawned());
        // From x = -10 the distance is exactly 50, which still matches; -20 gives 60.
        Assert.Equal("Ghost", Spawned(-10f));
        Assert.Equal("", Spawned(-20f));
        // A ReferenceHash name also counts as a location.
        Add("LocationProxy", 300f, 0f).Set(FixGhostInit.ReferenceHash, "Ruins".GetStableHashCode());
        Assert.Equal("Ghost", Spawned(300f));
        Add("LocationProxy", 320f, 0f).Set(ZDOVars.s_location, "Camp".GetStableHashCode());
        Assert.Equal("", Spawned(300f));
    }

    [Fact]
    public void ObjectsCountByPrefab()
    {
        ZNetScene.instance.m_prefabs["Rock"] = new("Rock");
        ZNetScene.instance.m_prefabs["Tree"] = new("Tree");
        Start("""
            - name: Imp
              requiredObjects: ["Rock 20, Tree 5"]
              forbiddenObjects: ["Tree 10"]
            """);
        Add("Rock", 15f, 15f);
        // Rock is about 21.2 from the origin, past 20, and about 14.1 from (5, 5).
        Assert.Equal("", Spawned());
        Assert.Equal("Imp", Spawned(5f, 5f));
        Add("Tree", 10f, 0f);
        // Tree is about 7.1 from (5, 5), inside the forbidden 10.
        Assert.Equal("", Spawned(5f, 5f));
    }

    [Fact]
    public void LoadingKeepsEntriesAndWarnsOnBadParts()
    {
        Start("""
            - name: Wolf
              requiredGlobalKeys: ["level 5"]
            - prefab: Bear
              forbiddenGlobalKeys: ["level"]
              requiredLocations: ["Ruins far, Ruins 20"]
            - name: Deer
            """);
        Assert.Equal(["Wolf", "Bear", "Deer"], SpawnSystem.instance.m_spawners.Select(spawn => spawn.m_name));
        // Deer has no requirements, so it gets no entry.
        Assert.Equal(["Wolf", "Bear"], Loader.Requirements.Keys.Select(spawn => spawn.m_name));
        Assert.Contains("spawns.yaml: Invalid requiredLocations part \"Ruins far\"", Output.ToString());
        // "Ruins far" is dropped and "Ruins 20" kept.
        Assert.Equal(20f, Assert.Single(Assert.Single(Loader.Requirements.Values.Last().Locations!)).Distance);
        Assert.Equal([true, false], Loader.Requirements.Values.Select(Requirements.UsesNumericKey));
    }
}
