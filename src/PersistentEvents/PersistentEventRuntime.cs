/*
 * Handlers around the game's persistent event system, which read each event's extra settings from
 * PersistentEventLoader.Extra. Awake installs the enabled events and resets the shared Running and
 * Timers state, and after a load or a client update the active events are relinked by name.
 * BeforeStart may cancel a start on global keys and passes the active count in __state to
 * AfterStart, which announces the new event. AfterListUpdate announces ends by comparing against
 * the previous list, RollRandomEvents starts events by chance, and CreateObjects places the
 * objects of settings loaded from data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ExpandWorldData.Service;
using UnityEngine;

namespace ExpandWorldData.PersistentEvents;

/// <summary>The handlers that Patcher binds to the persistent event system.</summary>
public static class PersistentEventRuntime
{
    /// <summary>The active events of the last list update.</summary>
    private static HashSet<PersistentEventSystem.ActiveEvent> Running = new();
    /// <summary>Seconds since each event was last rolled.</summary>
    private static readonly Dictionary<PersistentEventSystem.PersistentEvent, float> Timers = new();

    private static PersistentEventExtra? ExtraOf(PersistentEventSystem.PersistentEvent? ev) =>
        ev is not null && PersistentEventLoader.Extra.TryGetValue(ev, out PersistentEventExtra? extra) ? extra : null;

    public static void Awake(PersistentEventSystem __instance)
    {
        // Events without extra settings stay enabled. Clearing Running and Timers keeps a new
        // system from announcing or timing events of the previous one.
        __instance.m_events = PersistentEventManager.Events.Where(ev => ExtraOf(ev)?.Enabled ?? true).ToList();
        Running.Clear();
        Timers.Clear();
    }

    public static void AfterLoad(PersistentEventSystem __instance) => Relink(__instance);

    public static void AfterClientUpdate(PersistentEventSystem __instance) => Relink(__instance);

    /// <summary>Points the active events at the loaded definitions by name and drops the rest.</summary>
    private static void Relink(PersistentEventSystem system)
    {
        // Matches by internalName against all loaded events. A saved "gone" with no such event
        // gets null and is removed on the next line.
        foreach (PersistentEventSystem.ActiveEvent active in system.m_activeEvents)
            active.definition = PersistentEventManager.Events.Find(ev => ev.internalName == active.name);
        system.m_activeEvents.RemoveAll(active => active.definition is null);
    }

    public static bool BeforeStart(PersistentEventSystem __instance, string name, out int __state)
    {
        // Harmony hands __state from this prefix to AfterStart; returning false skips the start.
        __state = __instance.m_activeEvents.Count;
        PersistentEventExtra? extra = ExtraOf(__instance.m_events.Find(ev => ev.internalName == name));
        if (extra is null)
            return true;
        Func<string, bool> isSet = ZoneSystem.instance.GetGlobalKey;
        // A missing forbidden list forbids nothing, and a missing required list requires nothing.
        // With RequiredKeys ["boss"] and no boss key the start is cancelled, and a set "peace" in
        // ForbiddenKeys cancels it even when boss is set.
        return !StringList.Forbids(extra.ForbiddenKeys, isSet) && (extra.RequiredKeys is null || StringList.Pass(extra.RequiredKeys, isSet));
    }

    public static void AfterStart(PersistentEventSystem __instance, int __state)
    {
        // Only a list that grew means the start went through, and the game appends, so the last
        // entry is the new event.
        if (__instance.m_activeEvents.Count > __state)
            Announce(ExtraOf(__instance.m_activeEvents[^1].definition), true);
    }

    /// <summary>Events that left the list since the last update have ended.</summary>
    public static void AfterListUpdate(PersistentEventSystem __instance)
    {
        // Compares by instance, so an event counts as ended when its ActiveEvent object leaves the
        // list. Running is replaced right after, so a second call for another peer finds nothing
        // new and each end is announced once.
        foreach (PersistentEventSystem.ActiveEvent ended in Running.Where(active => !__instance.m_activeEvents.Contains(active)))
            Announce(ExtraOf(ended.definition), false);
        Running = __instance.m_activeEvents.ToHashSet();
    }

    private static void Announce(PersistentEventExtra? extra, bool start)
    {
        string? message = start ? extra?.StartMessage : extra?.EndMessage;
        if (!string.IsNullOrEmpty(message))
            MessageHud.instance.MessageAll(message);
        // A missing extra gives neither a message nor commands.
        foreach (string command in (start ? extra?.StartCommands : extra?.EndCommands) ?? [])
            Terminal.instance.TryRunCommand(command);
    }

    /// <summary>Rolls each event with an interval once per interval, its chance as a percent.</summary>
    public static void RollRandomEvents(PersistentEventSystem __instance)
    {
        foreach (PersistentEventSystem.PersistentEvent ev in __instance.m_events.ToList())
        {
            PersistentEventExtra? extra = ExtraOf(ev);
            if (extra is null || extra.Interval <= 0f)
                continue;
            // An event's timer starts from zero, at most one roll happens per call, and the
            // overshoot is kept. With 6 s steps and a 10 s interval the timer reads 6, then 12
            // (which rolls and keeps 2), then 8.
            float timer = Timers.GetValueOrDefault(ev) + Time.deltaTime;
            if (timer >= extra.Interval)
            {
                timer -= extra.Interval;
                // Range gives values from 0 up to but below 100, so Chance 100 always starts the
                // event and Chance 0 never does.
                if (UnityEngine.Random.Range(0f, 100f) < extra.Chance)
                    __instance.RPC_RequestStartEvent(0L, ev.internalName);
            }
            Timers[ev] = timer;
        }
    }

    /// <summary>Creates the objects of settings loaded from data; other settings run the vanilla body.</summary>
    public static bool CreateObjects(PersistentEventSystem.ObjectSpawnSettings __instance, Vector3 center)
    {
        // Returning true runs the game's own Create for settings that were not built from data.
        if (!PersistentEventLoader.ObjectExtra.TryGetValue(__instance, out PersistentEventObjectExtra? extra))
            return true;
        // Prefab names are looked up at this point, so prefabs registered after loading still
        // count; names the scene lacks are dropped.
        List<GameObject> prefabs = (extra.Prefabs ?? []).Select(ZNetScene.instance.GetPrefab).Where(prefab => prefab).ToList();
        // With no known prefab, nothing is created and the game's Create is skipped as well.
        if (prefabs.Count == 0)
            return false;
        // The int Range excludes its upper end, hence the + 1: minCount 2 and maxCount 4 give 2, 3
        // or 4 objects.
        int count = UnityEngine.Random.Range(__instance.minCount, __instance.maxCount + 1);
        for (int i = 0; i < count; i++)
        {
            // Each object gets a random angle and a distance up to maxDistanceFromEventCenter on
            // the flat plane, and keeps the centre's height. A limit of 20 keeps the squared
            // distance from the centre at most 400.
            float angle = UnityEngine.Random.Range(0f, 2f * MathF.PI);
            float distance = UnityEngine.Random.Range(0f, __instance.maxDistanceFromEventCenter);
            Vector3 position = new(center.x + distance * MathF.Cos(angle), center.y, center.z + distance * MathF.Sin(angle));
            GameObject prefab = prefabs[UnityEngine.Random.Range(0, prefabs.Count)];
            ZDO zdo = ZDOMan.instance.CreateNewZDO(position, prefab.name.GetStableHashCode());
            // Each object gets the settings' data entry, if there is one, written into its ZDO.
            extra.Data?.Write(zdo);
        }
        return false;
    }
}
