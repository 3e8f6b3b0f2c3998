using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Answers the computer opponents' questions about the arena, its bombs in play and its players.
/// </summary>
public class AIManager : MonoBehaviour
{
    /// <summary>
    /// The bombs in play: planted and not yet done exploding.
    /// </summary>
    public List<BombBehaviour> bombs = new List<BombBehaviour>();

    private static AIManager instance;

    public static AIManager Instance()
    {
        if (instance == null)
        {
            instance = FindObjectOfType<AIManager>();
        }
        return instance;
    }

    public Vector3 GetClosestOpponent(Transform self)
    {
        return self.position;
    }

    public float GetPositionDangerRatio(Vector3 pos)
    {
        return -1;
    }

    public Vector3 GetSafestPosition(Vector3 pos, List<float[]> posList, int depth)
    {
        return pos;
    }

    public float[] GetClosestWalkablePowerUp(Transform self, List<float[]> posList, bool verbose)
    {
        return null;
    }

    public Vector3 GetBestBombPosition(GameObject self, List<float[]> posList, float power, bool verbose)
    {
        return self.transform.position;
    }

    public bool IsPathBlocked(Vector3 pos, List<Vector3> path, int currentWaypoint)
    {
        return false;
    }
}
