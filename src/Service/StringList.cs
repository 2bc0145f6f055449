using System;
using System.Collections.Generic;
using System.Linq;

namespace ExpandWorldData.Service;

/// <summary>
/// A yaml list of strings. Each string is a row and its comma-separated parts the alternatives:
/// rows are ANDed and parts ORed.
/// </summary>
public class StringList : List<string>
{
    public static List<string[]>? ToRows(StringList? list)
    {
        return list?.Select(row => row.Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries)).ToList();
    }

    /// <summary>Every row has a part for which the check is true.</summary>
    public static bool Pass(List<string[]> rows, Func<string, bool> check) => rows.All(row => row.Any(check));

    /// <summary>Some listed part is true.</summary>
    public static bool Forbids(List<string[]>? rows, Func<string, bool> check) => rows is not null && rows.Any(row => row.Any(check));
}
