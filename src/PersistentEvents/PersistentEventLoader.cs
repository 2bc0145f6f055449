/*
 * Converts persistent event entries between their yaml shape and the engine's PersistentEvent and
 * ObjectSpawnSettings types. FromData builds an event along with its object settings, and stores
 * the values those engine types don't hold in the Extra and ObjectExtra dictionaries, keyed by the
 * new instances. ToData goes the other way using only engine fields, so extras, object data and
 * unresolved prefab names are not written back. The DefaultValue attributes repeat each field's
 * initializer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using ExpandWorldData.Data;
using ExpandWorldData.Service;
using UnityEngine;
using YamlDotNet.Serialization;

namespace ExpandWorldData.PersistentEvents;

/// <summary>
/// One persistent event entry of persistent_events.yaml.
/// </summary>
public class PersistentEventYaml
{
    public string name = "";

    [DefaultValue(true)]
    public bool enabled = true;

    [DefaultValue("$unknown_event")]
    public string mapToken = "$unknown_event";

    [DefaultValue(100f)]
    public float minRadius = 100f;

    [DefaultValue(300f)]
    public float maxRadius = 300f;

    [DefaultValue(-1)]
    public int maxConcurrent = -1;

    [DefaultValue("")]
    public string location = "";

    /// <summary>
    /// When both durations stay 0, FromData builds an event without a duration.
    /// </summary>
    [DefaultValue(0f)]
    public float minDuration;

    [DefaultValue(0f)]
    public float maxDuration;

    [DefaultValue("")]
    public string biome = "";

    [DefaultValue(1000f)]
    public float minDistance = 1000f;

    [DefaultValue(8000f)]
    public float maxDistance = 8000f;

    /// <summary>
    /// Altitudes are converted to heights through Helper.AltitudeToHeight when loading.
    /// </summary>
    [DefaultValue(970f)]
    public float maxAltitude = 970f;

    [DefaultValue(0f)]
    public float minAltitude;

    [DefaultValue(45f)]
    public float maxSlope = 45f;

    [DefaultValue(400f)]
    public float minDistanceFromSimilar = 400f;

    [DefaultValue("")]
    public string environment = "";

    [DefaultValue(false)]
    public bool perBiomeEnvironments;

    [DefaultValue("")]
    public string graphicalEffects = "";

    [DefaultValue("")]
    public string startMessage = "";

    [DefaultValue("")]
    public string endMessage = "";

    [DefaultValue(0f)]
    public float customChance;

    [DefaultValue(0f)]
    public float customInterval;

    [DefaultValue(null)]
    public StringList? requiredGlobalKeys;

    [DefaultValue(null)]
    public StringList? forbiddenGlobalKeys;

    [DefaultValue(null)]
    public string[]? startCommands;

    [DefaultValue(null)]
    public string[]? endCommands;

    /// <summary>
    /// Preserve keeps the objects list written even when the serializer is set to omit default
    /// values.
    /// </summary>
    [YamlMember(DefaultValuesHandling = DefaultValuesHandling.Preserve)]
    public PersistentEventObjectYaml[] objects = Array.Empty<PersistentEventObjectYaml>();
}

public class PersistentEventObjectYaml
{
    [YamlMember(DefaultValuesHandling = DefaultValuesHandling.Preserve)]
    public string[] prefabs = Array.Empty<string>();

    [DefaultValue(false)]
    public bool important;

    [DefaultValue(true)]
    public bool randomRotation = true;

    [DefaultValue(0)]
    public int minCount;

    [DefaultValue(10)]
    public int maxCount = 10;

    [DefaultValue(10f)]
    public float minDistanceFromOtherObjects = 10f;

    [DefaultValue(100f)]
    public float maxDistance = 100f;

    [DefaultValue(90f)]
    public float maxSlope = 90f;

    /// <summary>
    /// Parsed by name, case-insensitively, into a WaterSpawnRule by ParseWater.
    /// </summary>
    [DefaultValue("CanSpawnInWater")]
    public string water = "CanSpawnInWater";

    /// <summary>See PersistentEventObjectExtra - spawned objects can carry data too.</summary>
    [DefaultValue("")]
    public string data = "";
}

/// <summary>
/// Extras kept outside the event instances: enabling, custom chance and interval, required and
/// forbidden keys, messages and commands.
/// </summary>
public class PersistentEventExtra
{
    public bool Enabled;
    public float Chance;
    public float Interval;
    public List<string[]>? RequiredKeys;
    public List<string[]>? ForbiddenKeys;
    public string? StartMessage;
    public string? EndMessage;
    public string[]? StartCommands;
    public string[]? EndCommands;

    /// <summary>
    /// Key lists are parsed into rows here. The other values are copied as they are.
    /// </summary>
    public PersistentEventExtra(PersistentEventYaml data)
    {
        Enabled = data.enabled;
        Chance = data.customChance;
        Interval = data.customInterval;
        RequiredKeys = StringList.ToRows(data.requiredGlobalKeys);
        ForbiddenKeys = StringList.ToRows(data.forbiddenGlobalKeys);
        StartMessage = data.startMessage;
        EndMessage = data.endMessage;
        StartCommands = data.startCommands;
        EndCommands = data.endCommands;
    }
}

/// <summary>
/// Per-object extras the engine ignores: the prefab names and the data of the spawned objects.
/// </summary>
public class PersistentEventObjectExtra
{
    public string[]? Prefabs;
    public global::Data.DataEntry? Data;

    public PersistentEventObjectExtra(string[]? prefabs, global::Data.DataEntry? data)
    {
        Prefabs = prefabs;
        Data = data;
    }
}

public class PersistentEventLoader
{
    /// <summary>
    /// Filled by FromData and FromObject; nothing in this code removes entries.
    /// </summary>
    public static Dictionary<PersistentEventSystem.PersistentEvent, PersistentEventExtra> Extra = new();
    public static Dictionary<PersistentEventSystem.ObjectSpawnSettings, PersistentEventObjectExtra> ObjectExtra = new();

    public static PersistentEventSystem.PersistentEvent FromData(PersistentEventYaml data, string fileName)
    {
        // Min 0 and max 0 give no duration. Min 60 and max 0 give a duration, with the maximum
        // raised to Max(60, 0) = 60.
        bool hasDuration = data.minDuration > 0 || data.maxDuration > 0;
        PersistentEventSystem.PersistentEvent ev = new()
        {
            internalName = data.name,
            mapTokenString = data.mapToken,
            minRadius = data.minRadius,
            maxRadius = Mathf.Max(data.minRadius, data.maxRadius),
            maxConcurrent = data.maxConcurrent,
            locationToSpawn = data.location,
            hasDuration = hasDuration,
            minDurationInSeconds = data.minDuration,
            maxDurationInSeconds = Mathf.Max(data.minDuration, data.maxDuration),
            objectsToSpawn = data.objects.Select(obj => FromObject(obj, fileName)).ToList(),
            biomes = DataManager.ToBiomes(data.biome, fileName),
            minDistanceFromCenter = data.minDistance,
            maxDistanceFromCenter = data.maxDistance,
            minHeight = Helper.AltitudeToHeight(data.minAltitude),
            maxHeight = Helper.AltitudeToHeight(data.maxAltitude),
            maxSlope = data.maxSlope,
            minDistanceFromSimilar = data.minDistanceFromSimilar,
            environmentOverride = data.environment,
            perBiomeEnvironments = data.perBiomeEnvironments,
            graphicalEffects = ParseEffects(data.graphicalEffects, fileName)
        };
        Extra[ev] = new PersistentEventExtra(data);
        return ev;
    }

    private static PersistentEventSystem.ObjectSpawnSettings FromObject(PersistentEventObjectYaml data, string fileName)
    {
        PersistentEventSystem.ObjectSpawnSettings settings = new()
        {
            prefabs = data.prefabs.Select(name => ZNetScene.instance.GetPrefab(name)).Where(prefab => prefab).ToList(),
            important = data.important,
            randomRotation = data.randomRotation,
            minCount = data.minCount,
            maxCount = data.maxCount,
            minDistanceFromOtherEventObjects = data.minDistanceFromOtherObjects,
            maxDistanceFromEventCenter = data.maxDistance,
            maxSlope = data.maxSlope,
            waterSpawning = ParseWater(data.water, fileName)
        };
        // The original name list is kept here, including names that failed to resolve, together
        // with the data entry resolved by DataHelper.Get.
        ObjectExtra[settings] = new PersistentEventObjectExtra(data.prefabs, global::Data.DataHelper.Get(data.data, fileName));
        return settings;
    }

    /// <summary>
    /// Empty means no effects, "All" means every effect; anything else is parsed case-insensitively
    /// with a warning on failure.
    /// </summary>
    private static PersistentEventSystem.EventGraphicalEffects ParseEffects(string value, string fileName)
    {
        // Zero means no flags set.
        const PersistentEventSystem.EventGraphicalEffects none = 0;
        if (value == "")
            return none;

        if (value.Equals("All", StringComparison.OrdinalIgnoreCase))
            return ~none;

        // Enum.TryParse also accepts comma-separated names and numeric strings.
        if (Enum.TryParse(value, true, out PersistentEventSystem.EventGraphicalEffects effects))
            return effects;

        Log.Warning(fileName + ": Invalid graphicalEffects " + value + ".");
        return none;
    }

    private static PersistentEventSystem.ObjectSpawnSettings.WaterSpawnRule ParseWater(string value, string fileName)
    {
        if (Enum.TryParse(value, true, out PersistentEventSystem.ObjectSpawnSettings.WaterSpawnRule rule))
            return rule;

        Log.Warning(fileName + ": Invalid water rule " + value + ".");
        // On an unknown name it warns and falls back to the enum's zero value.
        return default;
    }

    /// <summary>
    /// Writes an event back in the yaml shape, without its extras.
    /// </summary>
    public static PersistentEventYaml ToData(PersistentEventSystem.PersistentEvent ev)
    {
        return new PersistentEventYaml
        {
            name = ev.internalName,
            mapToken = ev.mapTokenString,
            minRadius = ev.minRadius,
            maxRadius = ev.maxRadius,
            maxConcurrent = ev.maxConcurrent,
            location = ev.locationToSpawn ?? "",
            minDuration = ev.hasDuration ? ev.minDurationInSeconds : 0f,
            maxDuration = ev.hasDuration ? ev.maxDurationInSeconds : 0f,
            biome = DataManager.FromBiomes(ev.biomes),
            minDistance = ev.minDistanceFromCenter,
            maxDistance = ev.maxDistanceFromCenter,
            minAltitude = ev.minHeight - Helper.AltitudeToHeight(0f),
            maxAltitude = ev.maxHeight - Helper.AltitudeToHeight(0f),
            maxSlope = ev.maxSlope,
            minDistanceFromSimilar = ev.minDistanceFromSimilar,
            environment = ev.environmentOverride ?? "",
            perBiomeEnvironments = ev.perBiomeEnvironments,
            graphicalEffects = ev.graphicalEffects == 0 ? "" : (int)ev.graphicalEffects == -1 ? "All" : ev.graphicalEffects.ToString(),
            objects = ev.objectsToSpawn.Select(ToObjectData).ToArray()
        };
    }

    private static PersistentEventObjectYaml ToObjectData(PersistentEventSystem.ObjectSpawnSettings obj)
    {
        return new PersistentEventObjectYaml
        {
            prefabs = obj.prefabs?.Select(prefab => prefab.name).ToArray() ?? Array.Empty<string>(),
            important = obj.important,
            randomRotation = obj.randomRotation,
            minCount = obj.minCount,
            maxCount = obj.maxCount,
            minDistanceFromOtherObjects = obj.minDistanceFromOtherEventObjects,
            maxDistance = obj.maxDistanceFromEventCenter,
            maxSlope = obj.maxSlope,
            water = obj.waterSpawning.ToString()
        };
    }
}
