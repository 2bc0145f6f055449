/*
 * Turns a comma-separated biome text into Heightmap.Biome flags and back. "Meadows, plains" gives
 * Meadows | Plains, "Swamp, Lava" gives Swamp plus a warning for Lava, and empty text gives None.
 * FromBiomes writes None as an empty text and otherwise uses the flag names, such as "Meadows,
 * Plains".
 */
using System;
using System.Linq;
using ExpandWorldData.Service;

namespace ExpandWorldData.Data;

public static class DataManager
{
    /// <summary>Comma-separated biome names, case-insensitive; a bad name warns and is left out.</summary>
    public static Heightmap.Biome ToBiomes(string biome, string fileName)
    {
        Heightmap.Biome result = Heightmap.Biome.None;
        foreach (string name in biome.Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries))
        {
            if (Enum.TryParse(name, true, out Heightmap.Biome value))
                result |= value;
            else
                Log.Warning(fileName + ": Invalid biome " + name + ".");
        }
        return result;
    }

    public static string FromBiomes(Heightmap.Biome biomes) => biomes == Heightmap.Biome.None ? "" : biomes.ToString();
}
