/*
 * Reads persistent_events.yaml and turns each entry into a game event through
 * PersistentEventLoader.FromData, passing the bare file name for its warnings. A missing file
 * leaves Events empty, and HasData reports whether any event was loaded.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ExpandWorldData.PersistentEvents;

/// <summary>Keeps the events loaded from persistent_events.yaml.</summary>
public static class PersistentEventManager
{
    public static List<PersistentEventSystem.PersistentEvent> Events = new();

    public static bool HasData => Events.Count > 0;

    public static void Load(string file)
    {
        string fileName = Path.GetFileName(file);
        // Events is replaced rather than cleared, so lists taken from it earlier keep the previous
        // events.
        Events = (Helper.Read<List<PersistentEventYaml>>(file) ?? new()).Select(data => PersistentEventLoader.FromData(data, fileName)).ToList();
    }
}
