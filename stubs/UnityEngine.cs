// Stand-in for UnityEngine: only the members that the mod and the example call.
namespace UnityEngine;

public struct Vector3(float x, float y, float z)
{
    public float x = x, y = y, z = z;

    public override string ToString() => $"({x:0.#}, {y:0.#}, {z:0.#})";
}

public static class Mathf
{
    public static float Max(float a, float b) => Math.Max(a, b);
}

public class Object
{
    public string name = "";

    public static implicit operator bool(Object obj) => obj is not null;
}

public class GameObject : Object
{
    public GameObject(string name) => this.name = name;
}

public static class Random
{
    private static readonly System.Random Source = new();

    /// <summary>An int from min up to but not including max.</summary>
    public static int Range(int min, int max) => Source.Next(min, max);

    public static float Range(float min, float max) => min + (max - min) * Source.NextSingle();
}

public static class Time
{
    public static float deltaTime;
}
