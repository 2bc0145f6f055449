// Stand-in for BepInEx: the plugin base class, its attribute, the config path and a log source.
namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin(string GUID, string Name, string Version) : Attribute
    {
        public string GUID = GUID, Name = Name, Version = Version;
    }

    public class BaseUnityPlugin
    {
        public Logging.ManualLogSource Logger { get; } = new();
    }

    public static class Paths
    {
        public static string ConfigPath = "";
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public void LogWarning(object data) => Console.WriteLine("[Warning] " + data);
    }
}
