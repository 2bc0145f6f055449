/*
 * Adds extra conditions to the game's spawners, looked up in Loader.Requirements by each
 * SpawnData. Key and environment conditions are woven in by transpilers that turn reads of
 * m_requiredGlobalKey and m_requiredEnvironments into calls to RequiredKey and
 * RequiredEnvironments. Those calls return a value that makes the vanilla test fail whenever the
 * extra conditions fail. Location and object conditions run as postfixes that can only turn a
 * passing result into a failing one, by scanning ZDOs in the zones around the spawn point. Within
 * a list, every row must match, and a row matches when any one of its groups does.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using ExpandWorldData.Service;
using HarmonyLib;
using UnityEngine;

namespace ExpandWorldData.Spawn;

/// <summary>
/// The key, environment, location and object gates that a spawns.yaml entry can carry.
/// Keys and environments are applied by swapping reads of the vanilla fields; locations and objects
/// are checked against the ZDOs near the spawn point.
/// </summary>
public sealed class Requirements
{
    /// <summary>A world key that makes the vanilla check fail.</summary>
    private const string Never = "ewd_requirement_failed";

    /// <summary>The one-element list handed over for a failed environment requirement.</summary>
    private static readonly List<string> NeverList = new(1) { Never };
    /// <summary>
    /// Prefab hash of location proxy objects; IsLocation only accepts location ZDOs of this prefab.
    /// </summary>
    private static readonly int ProxyHash = "LocationProxy".GetStableHashCode();
    /// <summary>Reused across calls so repeated exists checks allocate nothing after the first.</summary>
    private static readonly List<ZDO> Temp = new();
    /// <summary>
    /// Shared by every FindObjects call within one Exists call, and cleared at the start of each
    /// call.
    /// </summary>
    private static readonly HashSet<ZoneSystem.SectorIndex> Visited = new();

    /// <summary>
    /// A null field means no rule of that kind. The Has properties test only for null, so an empty
    /// list still counts as present.
    /// </summary>
    public List<string[]>? Keys;
    public List<string[]>? ForbiddenKeys;
    public List<string[]>? Environments;
    public List<string[]>? ForbiddenEnvironments;
    /// <summary>
    /// Rows are ANDed and the groups inside a row are ORed, as RowsMatch evaluates them.
    /// </summary>
    public List<NearGroup[]>? Locations;
    public List<NearGroup[]>? ForbiddenLocations;
    public List<NearGroup[]>? Objects;
    public List<NearGroup[]>? ForbiddenObjects;

    public bool HasKeys => Keys is not null || ForbiddenKeys is not null;
    public bool HasEnvironments => Environments is not null || ForbiddenEnvironments is not null;
    public bool HasLocations => Locations is not null || ForbiddenLocations is not null;
    public bool HasObjects => Objects is not null || ForbiddenObjects is not null;

    public bool IsEmpty => !HasKeys && !HasEnvironments && !HasLocations && !HasObjects;

    /// <summary>
    /// Keys and environments arrive already parsed. Forbidden keys and environments are parsed here
    /// from data, and the near lists go through ParseNear with a flag that is true only for
    /// location lists.
    /// </summary>
    public static Requirements Create(Data data, string file, List<string[]>? keys, List<string[]>? environments)
    {
        return new Requirements
        {
            Keys = keys,
            ForbiddenKeys = StringList.ToRows(data.forbiddenGlobalKeys),
            Environments = environments,
            ForbiddenEnvironments = StringList.ToRows(data.forbiddenEnvironments),
            Locations = ParseNear(data.requiredLocations, "requiredLocations", file, true),
            ForbiddenLocations = ParseNear(data.forbiddenLocations, "forbiddenLocations", file, true),
            Objects = ParseNear(data.requiredObjects, "requiredObjects", file, false),
            ForbiddenObjects = ParseNear(data.forbiddenObjects, "forbiddenObjects", file, false),
        };
    }

    /// <summary>
    /// Parses a required/forbidden locations or objects list into NearGroup rows.
    /// </summary>
    private static List<NearGroup[]>? ParseNear(StringList? list, string field, string file, bool locations)
    {
        // A null result leaves the field null, so that kind of rule is skipped.
        List<DistanceGroup[]>? rows = DistanceRules.Parse(list, field, file);
        if (rows is null)
            return null;

        // The locations flag stored in each NearGroup later decides whether Exists compares hashes
        // to a ZDO's prefab or to a proxy's stored location.
        return rows.Select(row => row.Select(group => new NearGroup(group, locations)).ToArray()).ToList();
    }

    /// <summary>
    /// Refreshes every required and forbidden location group.
    /// </summary>
    public static void RefreshLocations()
    {
        foreach (Requirements requirements in Loader.Requirements.Values)
        {
            // Null lists are replaced by empty ones so that required and forbidden rows can be
            // walked in one loop.
            foreach (NearGroup[] row in (requirements.Locations ?? []).Concat(requirements.ForbiddenLocations ?? []))
            {
                foreach (NearGroup group in row)
                    group.Refresh();
            }
        }
    }

    /// <summary>
    /// Refreshes every required and forbidden object group.
    /// </summary>
    public static void RefreshObjects()
    {
        foreach (Requirements requirements in Loader.Requirements.Values)
        {
            RefreshGroup(requirements.Objects);
            RefreshGroup(requirements.ForbiddenObjects);
        }
    }

    private static void RefreshGroup(List<NearGroup[]>? groupRows)
    {
        if (groupRows is not null)
        {
            foreach (NearGroup[] row in groupRows)
            {
                foreach (NearGroup group in row)
                    group.Refresh();
            }
        }
    }

    /// <summary>Fails if any forbidden key is set, or if the required keys are not met.</summary>
    public bool KeysPass()
    {
        ZoneSystem zone = ZoneSystem.instance;
        // Forbidden keys are checked first, so a forbidden hit fails the check even when the
        // required keys are met.
        if (StringList.Forbids(ForbiddenKeys, zone.GetGlobalKey))
            return false;

        return Keys is null || StringList.Pass(Keys, zone.GetGlobalKey);
    }

    /// <summary>Same, read against the current environment.</summary>
    public bool EnvironmentsPass()
    {
        EnvMan env = EnvMan.instance;
        if (StringList.Forbids(ForbiddenEnvironments, env.IsEnvironment))
            return false;

        return Environments is null || StringList.Pass(Environments, env.IsEnvironment);
    }

    /// <summary>
    /// True if any required or forbidden key carries a numeric value.
    /// </summary>
    public static bool UsesNumericKey(Requirements requirements)
    {
        IEnumerable<string> allKeys = (requirements.Keys?.SelectMany(row => row) ?? Array.Empty<string>())
            .Concat(requirements.ForbiddenKeys?.SelectMany(row => row) ?? Array.Empty<string>());
        // A key counts as numeric when its second space-separated part parses as an int. For
        // example, "key 5" gives ["key","5"], which is true, while "key" alone is false.
        return allKeys.Any(key =>
        {
            string[] part = key.Split(' ');
            return part.Length > 1 && int.TryParse(part[1], out _);
        });
    }

    /// <summary>
    /// Replaces reads of the vanilla required key field with the requirement check.
    /// </summary>
    internal static IEnumerable<CodeInstruction> TranspileKeys(IEnumerable<CodeInstruction> instructions)
    {
        return ReplaceFieldReads(instructions, "m_requiredGlobalKey", nameof(RequiredKey));
    }

    internal static IEnumerable<CodeInstruction> TranspileEnvironments(IEnumerable<CodeInstruction> instructions)
    {
        return ReplaceFieldReads(instructions, "m_requiredEnvironments", nameof(RequiredEnvironments));
    }

    private static IEnumerable<CodeInstruction> ReplaceFieldReads(IEnumerable<CodeInstruction> instructions, string field, string replacement)
    {
        FieldInfo fieldInfo = AccessTools.Field(typeof(SpawnSystem.SpawnData), field);
        MethodInfo method = AccessTools.Method(typeof(Requirements), replacement);

        foreach (CodeInstruction instruction in instructions)
        {
            // ldfld pops the SpawnData instance and pushes the field value. A static call that
            // takes one SpawnData argument and returns the same type leaves the stack in the same
            // shape.
            if (instruction.LoadsField(fieldInfo))
            {
                instruction.opcode = OpCodes.Call;
                instruction.operand = method;
            }

            yield return instruction;
        }
    }

    /// <summary>
    /// Returns Never, a key the vanilla check finds unset, when the extra key conditions fail.
    /// Otherwise it returns the vanilla field, so spawns without rules behave as before.
    /// </summary>
    private static string RequiredKey(SpawnSystem.SpawnData spawn)
    {
        return Loader.Requirements.TryGetValue(spawn, out Requirements requirements)
            && requirements.HasKeys
            && !requirements.KeysPass()
                ? Never
                : spawn.m_requiredGlobalKey;
    }

    /// <summary>
    /// On failure it returns a list naming only Never, which the current environment cannot match.
    /// </summary>
    private static List<string> RequiredEnvironments(SpawnSystem.SpawnData spawn)
    {
        return Loader.Requirements.TryGetValue(spawn, out Requirements requirements)
            && requirements.HasEnvironments
            && !requirements.EnvironmentsPass()
                ? NeverList
                : spawn.m_requiredEnvironments;
    }

    /// <summary>
    /// Checks the required and forbidden locations around the spawn point.
    /// </summary>
    internal static void CheckLocations(SpawnSystem.SpawnData spawn, Vector3 spawnPoint, ref bool __result)
    {
        // A vanilla failure, or a spawn with no entry, is left untouched; this postfix only
        // narrows a passing result.
        if (!__result || !Loader.Requirements.TryGetValue(spawn, out Requirements requirements))
            return;

        if (!requirements.HasLocations)
            return;

        __result = NearbyPass(spawnPoint, requirements.Locations, requirements.ForbiddenLocations);
    }

    internal static void CheckObjects(SpawnSystem.SpawnData spawn, Vector3 spawnPoint, ref bool __result)
    {
        if (!__result || !Loader.Requirements.TryGetValue(spawn, out Requirements requirements))
            return;

        if (!requirements.HasObjects)
            return;

        __result = NearbyPass(spawnPoint, requirements.Objects, requirements.ForbiddenObjects);
    }

    /// <summary>
    /// A forbidden match wins over any required match.
    /// </summary>
    private static bool NearbyPass(Vector3 point, List<NearGroup[]>? required, List<NearGroup[]>? forbidden)
    {
        if (forbidden is not null && RowsMatch(forbidden, point))
            return false;

        return required is null || RowsMatch(required, point);
    }

    /// <summary>
    /// An empty row list returns true. An empty row has no group to match, so it fails the whole
    /// list.
    /// </summary>
    private static bool RowsMatch(List<NearGroup[]> rows, Vector3 point)
    {
        foreach (NearGroup[] row in rows)
        {
            bool matched = false;
            foreach (NearGroup group in row)
            {
                if (!Exists(group, point))
                    continue;

                matched = true;
                break;
            }

            if (!matched)
                return false;
        }

        return true;
    }

    /// <summary>
    /// Walks the zones around the point and returns true if a ZDO with one of the group's
    /// hashes lies within the group's distance (measured on the horizontal plane).
    /// </summary>
    private static bool Exists(NearGroup group, Vector3 point)
    {
        HashSet<int> hashes = group.Hashes;
        // A group with no hashes never matches. In a forbidden row it never blocks a spawn; in a
        // required row it fails that row.
        if (hashes.Count == 0)
            return false;

        ZDOMan zdoMan = ZDOMan.instance;
        Vector2s zone = ZoneSystem.GetZone(point);
        // Zones are 64 units wide. A distance of 100 gives (int)1.56 + 1 = 2 steps, so a 5 by 5
        // block of 25 zones is scanned.
        int steps = (int)(group.Distance / 64f) + 1;
        // Squared distances are compared so that no square root is needed.
        float distanceSq = group.Distance * group.Distance;
        Visited.Clear();

        for (int dx = -steps; dx <= steps; dx++)
        {
            for (int dz = -steps; dz <= steps; dz++)
            {
                Temp.Clear();
                zdoMan.FindObjects(new Vector2s(zone.x + dx, zone.y + dz), Temp, Visited);
                foreach (ZDO zdo in Temp)
                {
                    int prefab = zdo.GetPrefab();
                    // For object groups the ZDO's prefab hash must be listed. For location groups
                    // the ZDO must be a proxy whose stored location hash or reference hash is
                    // listed.
                    if (!group.Locations ? !hashes.Contains(prefab) : !IsLocation(zdo, hashes, prefab))
                        continue;

                    float px = zdo.m_position.x - point.x;
                    float pz = zdo.m_position.z - point.z;
                    // Only x and z count, so height differences are ignored.
                    if (px * px + pz * pz <= distanceSq)
                        return true;
                }
            }
        }

        return false;
    }

    private static bool IsLocation(ZDO zdo, HashSet<int> hashes, int prefab)
    {
        return prefab == ProxyHash && (hashes.Contains(zdo.GetInt(ZDOVars.s_location)) || hashes.Contains(zdo.GetInt(ExpandWorldData.Locations.FixGhostInit.ReferenceHash)));
    }
}
