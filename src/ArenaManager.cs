using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The arena's grid of cells, one unit each: x from 0 to Width + 1 and z from 0 to Height + 1, the outer ring being
/// walls. It builds the arena of a round from UnityEngine.Random, so one seed gives one arena.
/// </summary>
public class ArenaManager : MonoBehaviour
{
    public enum GridComponent
    {
        Free, Block, BlockUnbreakable, Bomb, PowerUp
    }

    public enum PowerUp
    {
        None, ExtraBomb, Fire
    }

    public const int Width = 13;
    public const int Height = 11;

    public Transform playersRoot;
    public Transform blocksRoot;
    public Transform powerupsRoot;
    public Dictionary<PowerUp, GameObject> powerupDict = new Dictionary<PowerUp, GameObject>();
    public GameObject blockPrefab;
    public GameObject pillarPrefab;
    public GameObject wallPrefab;
    public float blockChance = 0.7f;
    public float powerupChance = 0.3f;

    private GridComponent[,] grid = new GridComponent[Width + 2, Height + 2];
    private static ArenaManager instance;

    public static ArenaManager Instance()
    {
        if (instance == null)
        {
            instance = FindObjectOfType<ArenaManager>();
        }
        return instance;
    }

    public GridComponent GetGridComponent(Vector3 pos)
    {
        int x = Mathf.RoundToInt(pos.x), z = Mathf.RoundToInt(pos.z);
        return InArena(x, z) ? grid[x, z] : GridComponent.BlockUnbreakable;
    }

    public void SetGridComponent(Vector3 pos, GridComponent component)
    {
        int x = Mathf.RoundToInt(pos.x), z = Mathf.RoundToInt(pos.z);
        if (InArena(x, z))
        {
            grid[x, z] = component;
        }
    }

    private bool InArena(int x, int z)
    {
        return x >= 0 && z >= 0 && x < Width + 2 && z < Height + 2;
    }

    /// <summary>
    /// The corner cell where player number starts.
    /// </summary>
    public Vector3 GetStartPosition(int number)
    {
        return new Vector3(number % 2 == 0 ? 1 : Width, 0, number / 2 % 2 == 0 ? 1 : Height);
    }

    /// <summary>
    /// Fills list with the cells, as {x, z}, that can be walked to from pos over free and power-up cells, nearest
    /// first; pos's own cell comes first whatever it holds. At most 120 entries.
    /// </summary>
    public void GetWalkablePositions(Vector3 pos, List<float[]> list, bool verbose)
    {
        list.Clear();
        int x0 = Mathf.RoundToInt(pos.x), z0 = Mathf.RoundToInt(pos.z);
        bool[,] seen = new bool[Width + 2, Height + 2];
        list.Add(new float[] { x0, z0 });
        if (InArena(x0, z0))
        {
            seen[x0, z0] = true;
        }
        for (int i = 0; i < list.Count && list.Count < 120; i++)
        {
            int x = (int)list[i][0], z = (int)list[i][1];
            int[,] next = { { x + 1, z }, { x - 1, z }, { x, z + 1 }, { x, z - 1 } };
            for (int n = 0; n < 4 && list.Count < 120; n++)
            {
                int nx = next[n, 0], nz = next[n, 1];
                if (InArena(nx, nz) && !seen[nx, nz] && (grid[nx, nz] == GridComponent.Free || grid[nx, nz] == GridComponent.PowerUp))
                {
                    seen[nx, nz] = true;
                    list.Add(new float[] { nx, nz });
                }
            }
        }
        if (verbose)
        {
            Debug.Log("walkable from [" + x0 + ", " + z0 + "]: " + list.Count);
        }
    }

    /// <summary>
    /// Builds the arena of a round: walls around, a pillar on every cell with both coordinates even, and breakable
    /// blocks on the other cells, some holding a power-up, with the three cells of each start corner kept free.
    /// </summary>
    public void BuildArena()
    {
        Clear(blocksRoot);
        Clear(powerupsRoot);
        for (int x = 0; x < Width + 2; x++)
        {
            for (int z = 0; z < Height + 2; z++)
            {
                Vector3 pos = new Vector3(x, 0.5f, z);
                grid[x, z] = GridComponent.Free;
                if (x == 0 || z == 0 || x == Width + 1 || z == Height + 1)
                {
                    Place(wallPrefab, pos, GridComponent.BlockUnbreakable);
                }
                else if (x % 2 == 0 && z % 2 == 0)
                {
                    Place(pillarPrefab, pos, GridComponent.BlockUnbreakable);
                }
                else if (!NearCorner(x, z) && Random.value < blockChance)
                {
                    GameObject block = Place(blockPrefab, pos, GridComponent.Block);
                    block.GetComponent<BlockBehavior>().powerup = RandomPowerUp();
                }
            }
        }
    }

    private bool NearCorner(int x, int z)
    {
        int dx = Mathf.Min(x - 1, Width - x), dz = Mathf.Min(z - 1, Height - z);
        return dx + dz <= 1;
    }

    public PowerUp RandomPowerUp()
    {
        return Random.value < powerupChance ? (Random.value < 0.5f ? PowerUp.ExtraBomb : PowerUp.Fire) : PowerUp.None;
    }

    private GameObject Place(GameObject prefab, Vector3 pos, GridComponent component)
    {
        GameObject g = Instantiate(prefab, pos, Quaternion.identity);
        g.transform.SetParent(blocksRoot, true);
        SetGridComponent(pos, component);
        return g;
    }

    /// <summary>
    /// Drops a block from above onto a cell; it crushes what is there when it lands (BlockBehavior). An unbreakable
    /// one is named as a pillar, so that blasts stop at it and do not break it.
    /// </summary>
    public BlockBehavior DropBlock(float x, float z, PowerUp powerup, bool unbreakable)
    {
        GameObject g = Instantiate(blockPrefab, new Vector3(x, 8.5f, z), Quaternion.identity);
        g.transform.SetParent(blocksRoot, true);
        BlockBehavior block = g.GetComponent<BlockBehavior>();
        block.powerup = powerup;
        block.isUnbreakable = unbreakable;
        if (unbreakable)
        {
            g.name = "FallingPillar";
        }
        return block;
    }

    private static void Clear(Transform root)
    {
        for (int i = 0; i < root.childCount; i++)
        {
            Destroy(root.GetChild(i).gameObject);
        }
    }
}
