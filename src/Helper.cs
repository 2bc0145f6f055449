using System.IO;
using YamlDotNet.Serialization;

namespace ExpandWorldData;

public static class Helper
{
    public static bool IsServer() => ZNet.instance.IsServer();

    /// <summary>Altitudes count from the water level.</summary>
    public static float AltitudeToHeight(float altitude) => altitude + ZoneSystem.instance.m_waterLevel;

    /// <summary>Reads a yaml file; a missing or empty file gives null.</summary>
    public static T? Read<T>(string file) where T : class
    {
        return File.Exists(file) ? new DeserializerBuilder().Build().Deserialize<T>(File.ReadAllText(file)) : null;
    }
}
