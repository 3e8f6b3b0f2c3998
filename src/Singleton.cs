using UnityEngine;

/// <summary>
/// The one instance of T in the scene; made on first use where the scene has none.
/// </summary>
public class Singleton<T> where T : MonoBehaviour
{
    private static T instance;

    public static T Instance
    {
        get
        {
            if (instance == null)
            {
                instance = Object.FindObjectOfType<T>() ?? new GameObject(typeof(T).Name).AddComponent<T>();
            }
            return instance;
        }
    }
}
