using BepInEx.Logging;

namespace ExpandWorldData.Service;

public static class Log
{
    /// <summary>The plugin's log source, set at the start.</summary>
    public static ManualLogSource? Source;

    public static void Warning(string message) => Source?.LogWarning(message);
}
