using UnityEngine;

/// <summary>
/// Hands the colliders that enter this object's trigger on to a callback.
/// </summary>
public class TriggerCallback : MonoBehaviour
{
    public delegate bool Callback(TriggerCallback callback, Collider collider);

    private Callback callback;

    public void SetCallback(Callback callback)
    {
        this.callback = callback;
    }

    void OnTriggerEnter(Collider other)
    {
        if (callback != null)
        {
            callback(this, other);
        }
    }
}
