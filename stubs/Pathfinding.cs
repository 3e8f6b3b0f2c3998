// Stand-in for the A* pathfinding package (Pathfinding): a Seeker that searches the unit cells of the floor plane
// around cells where an enabled solid box collider stands, and calls back on a later frame.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Pathfinding
{
    public delegate void OnPathDelegate(Path p);

    public class Path
    {
        public bool error;
        public List<Vector3> vectorPath = new List<Vector3>();
    }

    public class Seeker : MonoBehaviour
    {
        /// <summary>
        /// Returns nothing in this stub, while the package's Seeker.StartPath returns the Path it
        /// starts. Here the whole search runs at once, and only the callback waits a frame.
        /// </summary>
        public void StartPath(Vector3 start, Vector3 end, OnPathDelegate callback)
        {
            Path p = Search(start, end);
            StartCoroutine(Deliver(p, callback));
        }

        IEnumerator Deliver(Path p, OnPathDelegate callback)
        {
            yield return null;
            callback(p);
        }

        Path Search(Vector3 start, Vector3 end)
        {
            var solid = new HashSet<(int, int)>();
            foreach (BoxCollider c in FindObjectsOfType<BoxCollider>())
            {
                if (!c.enabled || c.isTrigger || c.gameObject == gameObject) continue;
                Vector3 p = c.transform.position + c.center, h = Vector3.Scale(c.size, c.transform.lossyScale) / 2;
                if (p.y - Mathf.Abs(h.y) > 0.9f) continue;
                for (int x = Mathf.RoundToInt(p.x - Mathf.Abs(h.x) + 0.01f); x <= Mathf.RoundToInt(p.x + Mathf.Abs(h.x) - 0.01f); x++)
                    for (int z = Mathf.RoundToInt(p.z - Mathf.Abs(h.z) + 0.01f); z <= Mathf.RoundToInt(p.z + Mathf.Abs(h.z) - 0.01f); z++)
                        solid.Add((x, z));
            }
            (int, int) from = (Mathf.RoundToInt(start.x), Mathf.RoundToInt(start.z)), to = (Mathf.RoundToInt(end.x), Mathf.RoundToInt(end.z));
            int min = solid.Concat(new[] { from, to }).Min(c => System.Math.Min(c.Item1, c.Item2)) - 1;
            int max = solid.Concat(new[] { from, to }).Max(c => System.Math.Max(c.Item1, c.Item2)) + 1;
            var previous = new Dictionary<(int, int), (int, int)> { { from, from } };
            var open = new Queue<(int, int)>();
            open.Enqueue(from);
            while (open.Count > 0 && !previous.ContainsKey(to))
            {
                var c = open.Dequeue();
                foreach (var n in new[] { (c.Item1 + 1, c.Item2), (c.Item1 - 1, c.Item2), (c.Item1, c.Item2 + 1), (c.Item1, c.Item2 - 1) })
                    if (n.Item1 >= min && n.Item1 <= max && n.Item2 >= min && n.Item2 <= max && !solid.Contains(n) && !previous.ContainsKey(n))
                    {
                        previous[n] = c;
                        open.Enqueue(n);
                    }
            }
            Path path = new Path { error = !previous.ContainsKey(to) };
            for (var c = to; !path.error; c = previous[c])
            {
                path.vectorPath.Insert(0, c == from ? start : new Vector3(c.Item1, start.y, c.Item2));
                if (c == from) break;
            }
            return path;
        }
    }
}
