/*
 * Joins a random entry of First with a random entry of Last, giving 8 × 8 = 64 possible names.
 */
using UnityEngine;

public static class NameGenerator
{
    private static readonly string[] First = { "Bob", "Zap", "Kaboom", "Fuse", "Spark", "Boom", "Blast", "Pop" };
    private static readonly string[] Last = { "bert", "tastic", "ster", "o", "man", "ix", "zilla", "y" };

    public static string GetRandomName()
    {
        return First[Random.Range(0, First.Length)] + Last[Random.Range(0, Last.Length)];
    }
}
