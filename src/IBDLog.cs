using UnityEngine;

public static class IBDLog
{
    /// <summary>
    /// Writes a line to the game's log; event marks a user's action rather than a state change.
    /// </summary>
    public static void Log(string message, bool isEvent)
    {
        Debug.Log((isEvent ? "[event] " : "") + message);
    }
}
