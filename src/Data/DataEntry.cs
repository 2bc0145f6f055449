/*
 * Holds named int, float and string values that can be stamped onto a ZDO. DataHelper.Load reads a
 * yaml list of entries into a static map by name, and Get looks one up for a config file and warns
 * about unknown names. Write sets each value on the ZDO under the stable hash of its name. Load
 * must run before any Get, because a lookup only sees the entries loaded so far.
 */
using System.Collections.Generic;
using System.IO;
using ExpandWorldData;
using ExpandWorldData.Service;

namespace Data;

/// <summary>One data.yaml entry: named values that are written into a ZDO.</summary>
public class DataEntry
{
    public string name = "";
    public Dictionary<string, int>? ints;
    public Dictionary<string, float>? floats;
    public Dictionary<string, string>? strings;

    public void Write(ZDO zdo)
    {
        // A null map writes nothing. Ints, floats and strings are written in that order, so a name
        // used in two maps keeps the value from the later one.
        foreach (var pair in ints ?? new())
            zdo.Set(pair.Key.GetStableHashCode(), pair.Value);
        foreach (var pair in floats ?? new())
            zdo.Set(pair.Key.GetStableHashCode(), pair.Value);
        foreach (var pair in strings ?? new())
            zdo.Set(pair.Key.GetStableHashCode(), pair.Value);
    }
}

public static class DataHelper
{
    public static Dictionary<string, DataEntry> Entries = new();

    public static void Load(string file)
    {
        // Clearing first means a reload keeps nothing from the previous file; a duplicate name
        // keeps the last entry read.
        Entries.Clear();
        foreach (DataEntry entry in Helper.Read<List<DataEntry>>(file) ?? new())
            Entries[entry.name] = entry;
    }

    /// <summary>"" means no data; an unknown name warns and gives none.</summary>
    public static DataEntry? Get(string name, string fileName)
    {
        if (name == "")
            return null;
        if (Entries.TryGetValue(name, out DataEntry? entry))
            return entry;
        Log.Warning(fileName + ": Missing data entry " + name + ".");
        return null;
    }
}
