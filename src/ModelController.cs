/*
 * Animates and colours a player's visible model under root. While the player is alive or a ghost,
 * LateUpdate turns each frame's movement into the Walk flag, the animation speed and a smoothed
 * heading; otherwise it spins the model about a random axis. Colours come from an eight-entry
 * palette indexed by player number, with the outline at half of each channel. SetNewModel points
 * animation and the body renderer at a swapped model.
 */
using UnityEngine;

public class ModelController : MonoBehaviour {
    public static readonly Color[] Colors = new Color[] {
        new Color(0, 0.3f, 1),
        new Color(0.1f, 0.5f, 0.1f),
        new Color(0.5f, 0, 0),
        new Color(0.5f, 0.5f, 0),
        new Color(0.1f, 0.6f, 0.5f),
        new Color(0.5f, 0.1f, 0.5f),
        new Color(0.6f, 0.3f, 0.1f),
        new Color(0.4f, 0.4f, 0.4f)
    };
    /// <summary>
    /// Same order as Colors, so a player number indexes both; valid numbers are 0 to 7.
    /// </summary>
    public static readonly string[] COLOR_NAMES = new string[] {
        "Blue", "Green", "Red", "Yellow", "Cyan", "Magenta", "Orange", "Grey"
    };
    private PlayerController playerController;

    public void Start() {
        playerController = GetComponent<PlayerController>();
        lastPos = transform.position;
        animator = root.GetComponent<Animator>();
        animTimer = new Timer(0.1f);
        // Each component lies in [-1, 1]; the axis stays fixed for this object's lifetime.
        deathRot = new Vector3(Random.value * 2 - 1, Random.value * 2 - 1, Random.value * 2 - 1);
    }

    public void SetNewModel(Transform root) {
        this.root = root;
        animator = root.GetComponent<Animator>();
        mRenderer = root.GetComponentInChildren<SkinnedMeshRenderer>();
    }

    public Transform root;
    private Animator animator;
    private Timer animTimer;
    private float totTime;
    private float moveRatio;
    private Vector3 lastPos;

    public Renderer mRenderer;
    private Color mColor = Color.white;
    private Vector3 deathRot;

    private void LateUpdate() {
        if (playerController.IsAlive() || playerController.IsGhost()) {
            totTime += Time.deltaTime;
            // Scaled by 1000, so a threshold of 0.1 means 0.0001 units moved this frame.
            Vector3 movement = (transform.position - lastPos) * 1000;
            lastPos = transform.position;
            if (playerController.IsAlive()) {
                if (movement.magnitude > 0.1f) {
                    // Walk stays on until animTimer is done; any movement above 0.1 restarts it,
                    // and idling plays at speed 0.4.
                    animTimer.Reset();
                }
                animTimer.Update(Time.deltaTime);
                animator.SetBool("Walk", !animTimer.IsDone());
                SetAnimationSpeed(!animTimer.IsDone() ? 1 : 0.4f);
            }
            if (movement.magnitude > 0.01f) {
                // Rises by 0.1 per moving frame up to 1 and decays by ×0.9 when still.
                moveRatio = Mathf.Min(1, moveRatio + 0.1f);
            } else {
                moveRatio = moveRatio * 0.9f;
            }
            if (movement.magnitude > 0.1f) {
                // Atan2(x, z) gives the heading about the y axis.
                Vector3 turnAngle = new Vector3(0, Mathf.Atan2(movement.x, movement.z) * Mathf.Rad2Deg, 0);
                // Turns 10% of the way toward the new heading each frame.
                root.rotation = Quaternion.Slerp(root.rotation, Quaternion.Euler(turnAngle), 0.1f);
            }
        } else {
            // Death spin of 360 degrees per second about a point 0.75 above the player.
            root.RotateAround(transform.position + (Vector3.up * 0.75f), deathRot, Time.deltaTime * 360);
        }
    }

    public void SetColor(int playerNumber) {
        mColor = Colors[playerNumber];
        Color c = Colors[playerNumber];
        // Outline is half the body colour on each channel.
        Color cc = new Color(c.r * 0.5f, c.g * 0.5f, c.b * 0.5f);
        mRenderer.material.SetColor("_Color", c);
        mRenderer.material.SetColor("_OutlineColor", cc);
        // Also colours every renderer under root, mRenderer included.
        SetColor(playerNumber, root);
    }

    public static void SetColor(int playerNumber, Transform rootTransform) {
        Color c = Colors[playerNumber];
        Color cc = new Color(c.r * 0.5f, c.g * 0.5f, c.b * 0.5f);
        Renderer[] rends = rootTransform.GetComponentsInChildren<Renderer>();
        foreach (Renderer r in rends) {
            r.material.SetColor("_Color", c);
            r.material.SetColor("_OutlineColor", cc);
        }
    }

    public Color GetBodyColor() {
        return mColor;
    }

    public Color GetBodyColor(int playerNumber) {
        return Colors[playerNumber];
    }

    public void SetAlive(bool alive) {
        SetAnimationSpeed(0.5f);
        animator.SetBool("Dead", !alive);
        if (alive) {
            // On revive, the model snaps back to the player's pose, undoing the death spin.
            root.position = transform.position;
            root.rotation = transform.rotation;
        }
    }

    private void SetAnimationSpeed(float speed) {
        // The animator runs on scaled time, so it already follows slow motion and pause.
        animator.speed = speed;
    }
}
