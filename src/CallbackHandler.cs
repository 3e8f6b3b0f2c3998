using UnityEngine;

// Common baseclass for our callback handlers.
public abstract class CallbackHandler : MonoBehaviour
{
    /// <summary>
    /// Each handler decides how to act on a received message string.
    /// </summary>
    public abstract void SendCallbackMessage(string msg);
}
