using UnityEngine;

/// <summary>
/// Counts time up to a duration: Update adds the time passed and tells whether the duration is reached.
/// </summary>
public class Timer
{
    private float duration;
    private float elapsed;

    public Timer(float duration)
    {
        this.duration = duration;
    }

    public bool Update(float deltaTime)
    {
        elapsed += deltaTime;
        return IsDone();
    }

    public void Reset()
    {
        elapsed = 0;
    }

    public bool IsDone()
    {
        return elapsed >= duration;
    }

    public float Ratio()
    {
        return Mathf.Clamp01(elapsed / duration);
    }

    public float InvRatio()
    {
        return 1 - Ratio();
    }
}
