using System.Collections.Generic;
using UnityEngine;
using Grid = ArenaManager.GridComponent;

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

    /// <summary>
    /// The position of the closest other player alive, or self's own when there is none.
    /// </summary>
    public Vector3 GetClosestOpponent(Transform self)
    {
        Vector3 best = self.position;
        float bestDist = float.MaxValue;
        foreach (PlayerController p in FindObjectsOfType<PlayerController>())
        {
            float dist = Vector3.Distance(self.position, p.transform.position);
            if (p.transform != self && p.IsAlive() && dist < bestDist)
            {
                best = p.transform.position;
                bestDist = dist;
            }
        }
        return best;
    }

    /// <summary>
    /// -1 where no bomb's blast reaches pos, else how soon one will: the largest share of a fuse burnt, 1 exploding.
    /// </summary>
    public float GetPositionDangerRatio(Vector3 pos)
    {
        float ratio = -1;
        foreach (BombBehaviour bomb in bombs)
        {
            if (bomb.InBlastPosition(pos))
            {
                ratio = Mathf.Max(ratio, bomb.IsExploding() ? 1 : bomb.GetDurationRatio());
            }
        }
        return ratio;
    }

    /// <summary>
    /// The least dangerous cell of posList (every reachable one, so depth needs no deeper search), of equals the
    /// nearest to pos; pos itself when none is safer.
    /// </summary>
    public Vector3 GetSafestPosition(Vector3 pos, List<float[]> posList, int depth)
    {
        Vector3 best = pos;
        float bestDanger = GetPositionDangerRatio(pos), bestDist = 0;
        foreach (float[] p in posList)
        {
            Vector3 cell = Cell(p);
            float danger = GetPositionDangerRatio(cell), dist = Mathf.Abs(cell.x - pos.x) + Mathf.Abs(cell.z - pos.z);
            if (danger < bestDanger || (danger == bestDanger && dist < bestDist))
            {
                best = cell;
                bestDanger = danger;
                bestDist = dist;
            }
        }
        return best;
    }

    /// <summary>
    /// The nearest cell of posList holding a power-up that no blast will reach, or null.
    /// </summary>
    public float[] GetClosestWalkablePowerUp(Transform self, List<float[]> posList, bool verbose)
    {
        foreach (float[] p in posList)
        {
            if (ArenaManager.Instance().GetGridComponent(Cell(p)) == Grid.PowerUp && GetPositionDangerRatio(Cell(p)) == -1)
            {
                return p;
            }
        }
        return null;
    }

    /// <summary>
    /// Of the safe cells of posList that leave a safe cell to flee to, the one where a bomb of this power breaks the
    /// most blocks, the nearest of equals; if none breaks any, the one nearest the closest opponent; if none is
    /// safe, self's own.
    /// </summary>
    public Vector3 GetBestBombPosition(GameObject self, List<float[]> posList, float power, bool verbose)
    {
        Vector3 best = self.transform.position, opponent = GetClosestOpponent(self.transform);
        int bestCount = -1;
        float bestDist = float.MaxValue;
        foreach (float[] p in posList)
        {
            Vector3 cell = Cell(p);
            bool escape = false;
            foreach (float[] q in posList)
            {
                escape |= !BombBehaviour.InBlastPosition(Cell(q), cell, power) && GetPositionDangerRatio(Cell(q)) == -1;
            }
            int count = CountBlocks(cell, power);
            float dist = Vector3.Distance(cell, opponent);
            if (escape && GetPositionDangerRatio(cell) == -1 && (count > bestCount || (count == 0 && bestCount == 0 && dist < bestDist)))
            {
                best = cell;
                bestCount = count;
                bestDist = dist;
            }
        }
        if (verbose)
        {
            Debug.Log(self.name + " bomb breaks " + bestCount + " blocks");
        }
        return best;
    }

    private static Vector3 Cell(float[] p)
    {
        return new Vector3(p[0], 0, p[1]);
    }

    private static int CountBlocks(Vector3 pos, float power)
    {
        int count = 0;
        foreach (Vector3 dir in new[] { Vector3.left, Vector3.right, Vector3.forward, Vector3.back })
        {
            Grid g = Grid.Free;
            for (int i = 1; i <= power && g == Grid.Free; i++)
            {
                g = ArenaManager.Instance().GetGridComponent(pos + dir * i);
                count += g == Grid.Block ? 1 : 0;
            }
        }
        return count;
    }

    /// <summary>
    /// True if a waypoint after currentWaypoint, out of pos's cell, now holds a block or a bomb, or is in the last
    /// 30% of a fuse and sooner than pos.
    /// </summary>
    public bool IsPathBlocked(Vector3 pos, List<Vector3> path, int currentWaypoint)
    {
        for (int i = currentWaypoint + 1; i < path.Count; i++)
        {
            Grid g = ArenaManager.Instance().GetGridComponent(path[i]);
            bool here = Mathf.Abs(path[i].x - pos.x) < 0.5f && Mathf.Abs(path[i].z - pos.z) < 0.5f;
            if (!here && (g == Grid.Block || g == Grid.BlockUnbreakable || g == Grid.Bomb
                || GetPositionDangerRatio(path[i]) > Mathf.Max(0.7f, GetPositionDangerRatio(pos))))
            {
                return true;
            }
        }
        return false;
    }
}
