// Stand-in for the game's persistent event system: the event list, the active events, their
// start, countdown and end, and the list that the server sends to the clients. Events start at
// the world's centre; nothing is sent over a network.
using System.Runtime.CompilerServices;
using UnityEngine;

public class PersistentEventSystem
{
    public static PersistentEventSystem instance;
    public List<PersistentEvent> m_events = new();
    public List<ActiveEvent> m_activeEvents = new();

    [Flags]
    public enum EventGraphicalEffects { Fog = 1, Rain = 2, Lightning = 4 }

    public class PersistentEvent
    {
        public string internalName = "", mapTokenString = "", locationToSpawn, environmentOverride;
        public float minRadius, maxRadius, minDurationInSeconds, maxDurationInSeconds, minDistanceFromCenter, maxDistanceFromCenter;
        public float minHeight, maxHeight, maxSlope, minDistanceFromSimilar;
        public int maxConcurrent;
        public bool hasDuration, perBiomeEnvironments;
        public List<ObjectSpawnSettings> objectsToSpawn = new();
        public Heightmap.Biome biomes;
        public EventGraphicalEffects graphicalEffects;
    }

    public class ObjectSpawnSettings
    {
        public enum WaterSpawnRule { CanSpawnInWater, CannotSpawnInWater, MustSpawnInWater }

        public List<GameObject> prefabs = new();
        public bool important, randomRotation;
        public int minCount, maxCount;
        public float minDistanceFromOtherEventObjects, maxDistanceFromEventCenter, maxSlope;
        public WaterSpawnRule waterSpawning;

        /// <summary>Places one object of each prefab at the event's centre.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Create(Vector3 center)
        {
            foreach (GameObject prefab in prefabs)
                ZDOMan.instance.CreateNewZDO(center, prefab.name.GetStableHashCode());
        }
    }

    public class ActiveEvent
    {
        public string name = "";
        public PersistentEvent definition;
        public Vector3 position;
        public float timeLeft;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Awake() => instance = this;

    /// <summary>Restores the active events of a saved world.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Load(List<string> names)
    {
        foreach (string name in names)
            m_activeEvents.Add(Activate(name));
    }

    private ActiveEvent Activate(string name)
    {
        PersistentEvent definition = m_events.Find(ev => ev.internalName == name);
        return new ActiveEvent { name = name, definition = definition, timeLeft = definition?.maxDurationInSeconds ?? 0f };
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Update()
    {
        foreach (ActiveEvent active in m_activeEvents)
            active.timeLeft -= Time.deltaTime;
        m_activeEvents.RemoveAll(active => active.definition is { hasDuration: true } && active.timeLeft <= 0f);
        UpdateClientEventsList();
    }

    /// <summary>The server starts an event of the event list.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RPC_RequestStartEvent(long sender, string name)
    {
        ActiveEvent active = Activate(name);
        if (active.definition is null)
            return;
        m_activeEvents.Add(active);
        foreach (ObjectSpawnSettings settings in active.definition.objectsToSpawn)
            settings.Create(active.position);
        UpdateClientEventsList();
    }

    public void UpdateClientEventsList()
    {
        foreach (long peer in ZNet.instance.m_peers)
            UpdateClientEventsList(peer);
    }

    /// <summary>Sends the active events to one player; there is no network here.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateClientEventsList(long peer)
    {
    }

    /// <summary>A client takes the server's active events.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RPC_UpdateClientEventsList(long sender, List<string> names)
    {
        m_activeEvents = names.Select(name => Activate(name)).ToList();
    }
}
