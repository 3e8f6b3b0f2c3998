using UnityEngine;

public static class Utils
{
    /// <summary>
    /// Puts an object and all its children on one layer.
    /// </summary>
    public static void SetLayer(Transform root, int layer)
    {
        root.gameObject.layer = layer;
        for (int i = 0; i < root.childCount; i++)
        {
            SetLayer(root.GetChild(i), layer);
        }
    }
}
