/*
 * Binds PersistentEventSystem methods to PersistentEventRuntime handlers through Patches.Prefix
 * and Patches.Postfix, passing each one a flag built from whether event data exists and whether
 * this instance is the server.
 */
using HarmonyLib;

namespace ExpandWorldData.PersistentEvents;

/// <summary>
/// Registers the persistent event patches. They apply only when event data exists,
/// and all but the client list update and Awake only on the server.
/// </summary>
public static class Patcher
{
    public static void Patch(Harmony harmony)
    {
        // Both flags are read once here, so the conditions passed below are fixed at this call.
        bool server = Helper.IsServer();

        bool hasData = PersistentEventManager.HasData;

        Patches.Postfix(harmony, hasData, typeof(PersistentEventSystem), nameof(PersistentEventSystem.Awake), typeof(PersistentEventRuntime), nameof(PersistentEventRuntime.Awake), Priority.Normal);
        Patches.Postfix(harmony, hasData && server, typeof(PersistentEventSystem), nameof(PersistentEventSystem.Load), typeof(PersistentEventRuntime), nameof(PersistentEventRuntime.AfterLoad), Priority.Normal);
        Patches.Postfix(harmony, hasData && !server, typeof(PersistentEventSystem), nameof(PersistentEventSystem.RPC_UpdateClientEventsList), typeof(PersistentEventRuntime), nameof(PersistentEventRuntime.AfterClientUpdate), Priority.Normal);
        // RPC_RequestStartEvent gets both a prefix and a postfix: BeforeStart runs before the
        // vanilla body and AfterStart runs after it.
        Patches.Prefix(harmony, hasData && server, typeof(PersistentEventSystem), nameof(PersistentEventSystem.RPC_RequestStartEvent), typeof(PersistentEventRuntime), nameof(PersistentEventRuntime.BeforeStart), Priority.Normal);
        Patches.Postfix(harmony, hasData && server, typeof(PersistentEventSystem), nameof(PersistentEventSystem.RPC_RequestStartEvent), typeof(PersistentEventRuntime), nameof(PersistentEventRuntime.AfterStart), Priority.Normal);
        // The trailing type array selects the UpdateClientEventsList overload that takes a long.
        Patches.Postfix(harmony, hasData && server, typeof(PersistentEventSystem), nameof(PersistentEventSystem.UpdateClientEventsList), typeof(PersistentEventRuntime), nameof(PersistentEventRuntime.AfterListUpdate), Priority.Normal, new[] { typeof(long) });
        Patches.Postfix(harmony, hasData && server, typeof(PersistentEventSystem), nameof(PersistentEventSystem.Update), typeof(PersistentEventRuntime), nameof(PersistentEventRuntime.RollRandomEvents), Priority.Normal);

        Patches.Prefix(harmony, hasData && server, typeof(PersistentEventSystem.ObjectSpawnSettings), nameof(PersistentEventSystem.ObjectSpawnSettings.Create), typeof(PersistentEventRuntime), nameof(PersistentEventRuntime.CreateObjects), Priority.Normal);
    }
}
