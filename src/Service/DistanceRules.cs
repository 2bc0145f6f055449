using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace ExpandWorldData.Service;

/// <summary>Names within one distance of a point.</summary>
public record DistanceGroup(List<string> Names, float Distance);

public static class DistanceRules
{
    /// <summary>
    /// Each part of a row is "name distance"; the parts of a row with the same distance form one
    /// group. A part that does not parse is skipped with a warning.
    /// </summary>
    public static List<DistanceGroup[]>? Parse(StringList? list, string field, string file)
    {
        return StringList.ToRows(list)?.Select(row => row
            .Select(part => (part, split: part.Split(' ', System.StringSplitOptions.RemoveEmptyEntries)))
            .Where(p => p.split.Length == 2 && float.TryParse(p.split[1], NumberStyles.Float, CultureInfo.InvariantCulture, out _) || Warn(file, field, p.part))
            .GroupBy(p => float.Parse(p.split[1], CultureInfo.InvariantCulture), p => p.split[0])
            .Select(group => new DistanceGroup(group.ToList(), group.Key))
            .ToArray()).ToList();
    }

    private static bool Warn(string file, string field, string part)
    {
        Log.Warning($"{file}: Invalid {field} part \"{part}\", expected a name and a distance.");
        return false;
    }
}
