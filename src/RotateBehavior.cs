using UnityEngine;

/// <summary>
/// Turns its object about the vertical axis, e.g. the selected character in the menu.
/// </summary>
public class RotateBehavior : MonoBehaviour
{
    public float degreesPerSecond = 90;

    void Update()
    {
        transform.Rotate(0, degreesPerSecond * Time.deltaTime, 0);
    }
}
