/*
 * Registers Harmony prefixes and postfixes only when a condition holds, so callers pass a setting
 * or a role instead of wrapping each patch in an if. The target method is resolved by type and
 * name, with optional parameter types to pick an overload. The handler is a named method of the
 * patch type and carries the given priority.
 */
using System;
using HarmonyLib;

namespace ExpandWorldData;

/// <summary>Applies a handler to a method only when its condition holds.</summary>
public static class Patches
{
    public static void Prefix(Harmony harmony, bool condition, Type original, string method, Type patch, string patchMethod, int priority, Type[]? parameters = null)
    {
        if (condition)
            harmony.Patch(AccessTools.Method(original, method, parameters), prefix: Handler(patch, patchMethod, priority));
    }

    public static void Postfix(Harmony harmony, bool condition, Type original, string method, Type patch, string patchMethod, int priority, Type[]? parameters = null)
    {
        if (condition)
            harmony.Patch(AccessTools.Method(original, method, parameters), postfix: Handler(patch, patchMethod, priority));
    }

    /// <summary>
    /// When several handlers sit on one method, Harmony runs the higher priorities first.
    /// </summary>
    private static HarmonyMethod Handler(Type patch, string patchMethod, int priority) => new(AccessTools.Method(patch, patchMethod)) { priority = priority };
}
