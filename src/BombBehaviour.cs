/*
 * Runs a single bomb from placement to removal. Idle counts down a 3 second fuse, Exploding pushes
 * four trigger points outward along the grid axes, and Finished waits for the sound to end before
 * destroying the object. While Idle, a trigger collider stays a trigger until nothing has
 * overlapped it for the 0.1 second block timer; then it goes solid on the Bombs layer and grows
 * toward scale 2. Blast points report hits through Callback, which chains bombs, breaks blocks,
 * kills players, collects pick-ups and halts at pillars and walls. The grid cell is marked Bomb on
 * Start and freed when the blast reaches its magnitude.
 */
using System.Collections.Generic;
using UnityEngine;

public class BombBehaviour : MonoBehaviour {

    public enum State {
        Idle, Exploding, Finished
    }

    public State state;
    public AudioClip audioCount;
    public AudioClip audioExplode;
    public ParticleSystem particles;
    /// <summary>
    /// Distance the blast has travelled from the centre, in world units.
    /// </summary>
    private float explodeTime;
    public Timer timer = new Timer(3.0f);
    /// <summary>
    /// Blast reach in world units; Exploding ends once explodeTime reaches it.
    /// </summary>
    public float bombMagnitude = 1.0f;
    public float explodeSpeed = 5.0f;
    public PlayerController player;
    public GameObject[] blastPoints;
    /// <summary>
    /// Stays true until blockTimer expires; OnTriggerStay keeps restarting that timer.
    /// </summary>
    public bool isBlocked = true;
    /// <summary>
    /// Optional external list that the bomb removes itself from when its blast ends.
    /// </summary>
    public List<BombBehaviour> list;
    private Transform bombTransform;

    private void Start() {
        blastPoints = new GameObject[4];
        for (int i = 0; i < 4; i++) {
            blastPoints[i] = new GameObject("BlastPoint" + i);
            blastPoints[i].transform.parent = transform;
        }
        // Each point faces one of four directions; Callback passes the hitting point's forward to
        // Kill as the hit direction.
        blastPoints[0].transform.forward = -transform.right;
        blastPoints[1].transform.forward = transform.right;
        blastPoints[2].transform.forward = transform.forward;
        blastPoints[3].transform.forward = -transform.forward;
        particles = GameObject.Find("BombPathParticles").GetComponent<ParticleSystem>();
        blockTimer = new Timer(0.1f);

        bombTransform = this.transform.GetChild(0);
        // Random tilt of up to ±20 degrees on x and z, plus any yaw.
        bombTransform.eulerAngles = new Vector3((Random.value - 0.5f) * 40, Random.value * 360, (Random.value - 0.5f) * 40);

        ArenaManager.Instance().SetGridComponent(transform.position, ArenaManager.GridComponent.Bomb);
        PlayAudio(audioCount, 0.2f, 1);
    }

    private Timer blockTimer;
    private void FixedUpdate() {
        switch (state) {
            case State.Idle:
                if (!isBlocked) {
                    if (collider.isTrigger) {
                        gameObject.layer = LayerMask.NameToLayer("Bombs");
                        collider.isTrigger = false;
                    } else {
                        // Eases toward scale 2 each step, so a scale of 1 becomes 1.2, then 1.36.
                        bombTransform.localScale = bombTransform.localScale * 0.8f + (Vector3.one * 2) * 0.2f;
                    }
                } else {
                    if (blockTimer.Update(Time.deltaTime)) {
                        isBlocked = false;
                    }
                }
                if (timer.Update(Time.deltaTime)) {
                    Explode();
                }
                break;
            case State.Exploding:
                // Speed grows with magnitude. Magnitude 1 gives 5 × 0.99 ≈ 4.95 units per second,
                // so it ends in about 0.2 s; magnitude 4 gives about 9.9 units per second.
                explodeTime += Time.deltaTime * explodeSpeed * ((bombMagnitude + 2) * 0.33f);
                UpdateBlastPoints(0, explodeTime, Vector3.left, 1);
                UpdateBlastPoints(1, explodeTime, Vector3.right, 1);
                UpdateBlastPoints(2, explodeTime, Vector3.forward, 1);
                UpdateBlastPoints(3, explodeTime, Vector3.back, 1);
                if (explodeTime >= bombMagnitude) {
                    // Frees the cell, leaves the list and disables any blast colliders still
                    // active, so the blast stops hitting things.
                    ArenaManager.Instance().SetGridComponent(transform.position, ArenaManager.GridComponent.Free);
                    if (list != null) {
                        list.Remove(this);
                    }
                    foreach (GameObject g in blastPoints) {
                        if (g.collider != null) {
                            g.collider.enabled = false;
                        }
                    }
                    state = State.Finished;
                }
                break;
            case State.Finished:
                // Destruction waits for the explosion sound so it is not cut off.
                if (!audio.isPlaying) {
                    if (player != null) {
                        player.GetBombList().Remove(this);
                    }
                    Destroy(gameObject);
                }
                break;
        }
    }

    public void Explode() {
        // Repeat calls are ignored, so a bomb hit by several blast points explodes once.
        if (state != State.Idle) {
            return;
        }
        audio.time = 0.15f;
        // Volume is 0.5 + 0.1 per magnitude, capped at 1; pitch is 1.5 − 0.2 × magnitude, capped
        // at magnitude 5. Magnitude 1 gives 0.6 and 1.3.
        PlayAudio(audioExplode, Mathf.Min(1.0f, 0.5f + (bombMagnitude * 0.1f)), 1.5f - (Mathf.Min(5, bombMagnitude) * 0.2f));
        particles.transform.position = transform.position;
        particles.Emit(20);

        collider.enabled = false;
        Renderer[] renderers = GetComponentsInChildren<Renderer>();
        foreach (Renderer renderer in renderers) {
            renderer.enabled = false;
        }
        foreach (GameObject g in blastPoints) {
            // Each point gets a 0.5 trigger box and a kinematic rigidbody, which lets its trigger
            // events fire, and starts at the bomb centre.
            TriggerCallback script = g.AddComponent<TriggerCallback>();
            script.SetCallback(Callback);
            BoxCollider box = g.AddComponent<BoxCollider>();
            box.isTrigger = true;
            box.size = new Vector3(0.5f, 0.5f, 0.5f);
            Rigidbody body = g.AddComponent<Rigidbody>();
            body.isKinematic = true;
            g.transform.position = transform.position;
        }
        state = State.Exploding;
    }

    private void UpdateBlastPoints(int index, float time, Vector3 dir, int emitCount) {
        // A point whose collider a hit disabled stops advancing; the others move to centre + dir ×
        // time and emit particles.
        if (blastPoints[index].collider == null || !blastPoints[index].collider.enabled) {
            return;
        }
        Vector3 blastPos = transform.position + dir * time;
        blastPoints[index].transform.position = blastPos;
        particles.transform.position = blastPos;
        particles.Emit(emitCount);
    }

    /// <summary>
    /// Returns false while SetEnabled(false) is in force. Targets are told apart by name substring,
    /// and order matters: "NetworkPlayer" is tested before "Player", so those hits do nothing.
    /// Every branch except players and this bomb's own points disables the hitting point, ending
    /// that arm of the blast.
    /// </summary>
    public bool Callback(TriggerCallback callback, Collider collider) {
        if (!isEnabled) {
            return false;
        }
        GameObject g = collider.gameObject;
        if (g.name.Contains("Bubble")) {
            g.GetComponent<BombBehaviour>().Explode();
            callback.collider.enabled = false;
        } else if (g.name.Contains("Block")) {
            g.GetComponent<BlockBehavior>().Explode(true);
            callback.collider.enabled = false;
            // Breaking a block scores a point only for a bomb owned by a controlled player.
            if (player != null && player.isControlled) {
                RoundManager.Instance().AddPoints(1);
            }
        } else if (g.name.Contains("NetworkPlayer")) {
        } else if (g.name.Contains("Player")) {
            PlayerController c = g.GetComponent<PlayerController>();
            // A kill counts only for a controlled owner hitting a living player other than itself.
            if ((player != null) && (player.isControlled && !c.Equals(player) && (c.IsAlive()))) {
                Singleton<PersistenceManager>.Instance.State.Kills++;
            }
            g.GetComponent<PlayerController>().Kill(callback.transform.forward);
        } else if (g.name.Contains("PickUp")) {
            g.GetComponent<PowerUpBehavior>().CollectPowerUp();
            callback.collider.enabled = false;
        } else if (g.name.Contains("Pillar") || g.name.Contains("Wall")) {
            callback.collider.enabled = false;
        } else if (g.name.Contains("BlastPoint")) {
            // Overlaps with this bomb's own points are ignored; another bomb's point stops this
            // arm.
            foreach (GameObject b in blastPoints) {
                if (g == b) {
                    return true;
                }
            }
            callback.collider.enabled = false;
        }
        return true;
    }
    /// <summary>
    /// Any overlap restarts the block timer, which keeps the bomb a trigger.
    /// </summary>
    private void OnTriggerStay(Collider collider) {
        blockTimer.Reset();
    }

    private bool isEnabled = true;
    public void SetEnabled(bool flag) {
        isEnabled = flag;
    }

    public bool IsExploding() {
        return state == State.Exploding;
    }

    /// <summary>
    /// Returns the fuse timer's Ratio.
    /// </summary>
    public float GetDurationRatio() {
        return timer.Ratio();
    }

    private void PlayAudio(AudioClip clip, float volume, float pitch) {
        audio.clip = clip;
        audio.volume = volume;
        audio.pitch = pitch;
        audio.Play();
    }

    public bool InBlastPosition(Vector3 pos) {
        return InBlastPosition(pos, transform.position, bombMagnitude);
    }

    /// <summary>
    /// Cross-shaped test: the point must lie within half a cell of the bomb's row or column and
    /// within mag + 0.5 along the other axis. For a bomb at (0, 0) with mag 2, (2.4, 0.3) is inside
    /// and (0.6, 1) is outside.
    /// </summary>
    public static bool InBlastPosition(Vector3 pos, Vector3 bombPos, float mag) {
        if ((Mathf.Abs(pos.x - bombPos.x) < 0.5f && Mathf.Abs(pos.z - bombPos.z) < mag + 0.5f) ||
            (Mathf.Abs(pos.z - bombPos.z) < 0.5f && Mathf.Abs(pos.x - bombPos.x) < mag + 0.5f)) {
            return true;
        }
        return false;
    }
}
