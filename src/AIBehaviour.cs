/*
 * Drives a computer-controlled player through a small state machine. Idle picks a target on a
 * timer, Searching waits for the asynchronous path request, Moving steers along the returned
 * waypoints, and Evading requests a retreat right after a bomb is planted. On each Idle decision
 * the reachable cells are refreshed into posList, and the agent then takes the first choice that
 * applies: chase the closest opponent as a ghost, flee to a safe cell when the danger ratio here
 * exceeds -1, head for a reachable power-up, or walk to a bomb spot. OnPathComplete is the only
 * place that sets Moving, and ghost and respawn messages from the PlayerController send the agent
 * back to Idle.
 */
using UnityEngine;
using System.Collections.Generic;
using Pathfinding;

public class AIBehaviour : CallbackHandler {

    public enum State {
        Idle, Searching, Moving, Evading
    }
    public enum Action {
        None, Plant, Collect
    }

    private AIManager aiManager;
    private Seeker seeker;
    /// <summary>
    /// Latest successful path; currentWaypoint indexes its vectorPath.
    /// </summary>
    internal Path path;
    /// <summary>
    /// Each entry is an [x, z] pair for a walkable cell. It is refilled on every Idle decision and
    /// also drives the walk markers.
    /// </summary>
    private List<float[]> posList;
    private Timer timer;
    public Vector3 targetPos;
    private int currentWaypoint;
    private PlayerController playerController;
    public State state;
    public Action action;
    private bool setMarkerProps;
    public GameObject markerPrefab;
    private Transform mMarker;
    private List<Transform> walkMarkers;

    /// <summary>
    /// Arrival radius for a waypoint, and also the least distance the agent must cover between two
    /// stall checks.
    /// </summary>
    public float nextWaypointDistance = 0.1f;

    /// <summary>
    /// The stall check in Moving runs whenever Time.frameCount is a multiple of this.
    /// </summary>
    private int posCheckCount = 30;
    private Vector3 lastPosCheck = Vector3.zero;

    /// <summary>
    /// Starts true so the first ClearWalkableMarkerPositions call really hides the markers.
    /// </summary>
    private bool debugShowing = true;

    public void Start() {
        playerController = GetComponent<PlayerController>();
        if (playerController != null) {
            playerController.SetCallback(this);
        }
        GetComponentInChildren<TextMesh>().text = NameGenerator.GetRandomName();
        aiManager = AIManager.Instance();
        seeker = GetComponent<Seeker>();
        posList = new List<float[]>();
        // Random.value lies in [0, 1], so the interval falls between 0.2 and 0.45 seconds, which
        // staggers decisions when several agents start together.
        timer = new Timer(0.2f + (UnityEngine.Random.value * 0.25f));

        // Markers are grouped under one object per agent inside the arena's players root.
        Transform markerParent = new GameObject("MarkerParent[" + this.gameObject.name + "]").transform;
        markerParent.SetParent(ArenaManager.Instance().playersRoot.transform, false);
        mMarker = ((GameObject)Object.Instantiate(markerPrefab, transform.position, Quaternion.identity)).transform;
        mMarker.name = "MarkerObject[" + this.gameObject.name + "]";
        mMarker.parent = markerParent;
        mMarker.renderer.enabled = false;

        walkMarkers = new List<Transform>();
        // 120 small markers are made up front; SetWalkableMarkerPositions moves one onto each
        // posList entry.
        for (int i = 0; i < 120; i++) {
            Transform t = ((GameObject)Object.Instantiate(markerPrefab, transform.position, Quaternion.identity)).transform;
            t.localScale = Vector3.one * 0.25f;
            t.parent = markerParent;
            walkMarkers.Add(t);
            t.renderer.enabled = false;
        }
    }

    /// <summary>
    /// Both messages just reset to Idle; any other message is ignored.
    /// </summary>
    public override void SendCallbackMessage(string msg) {
        switch (msg) {
            case "ghost":
                Reset();
                break;
            case "respawn":
                Reset();
                break;
        }
    }

    /// <summary>
    /// Path requests are asynchronous; the state stays Searching until this callback runs, and a
    /// failed path returns it to Idle to choose again.
    /// </summary>
    public void OnPathComplete(Path p) {
        if (!p.error) {
            path = p;
            currentWaypoint = 0;
            if (GameManager.Instance().drawDebugObjects) {
                SetMarkerProps();
                // The path's last point is lifted to 1.5 plus 0.25 per player number, so player
                // 2's marker sits at 2.0 above other players' markers.
                Vector3 pos = path.vectorPath[path.vectorPath.Count - 1];
                pos.y = 1.5f + (playerController.GetNumber() * 0.25f);
                mMarker.renderer.enabled = true;
                mMarker.position = pos;
                SetWalkableMarkerPositions();
            } else {
                // Without debug drawing this hides the markers, but only once, because of
                // debugShowing.
                ClearWalkableMarkerPositions();
            }
            state = State.Moving;
        } else {
            state = State.Idle;
        }
    }

    /// <summary>
    /// Colours are applied only on the first call: the player colour with alpha 0.7.
    /// </summary>
    private void SetMarkerProps() {
        if (setMarkerProps) {
            return;
        }
        setMarkerProps = true;
        Color c = playerController.GetColor();
        Color cc = new Color(c.r, c.g, c.b, 0.7f);
        mMarker.renderer.material.color = cc;
        foreach (Transform t in walkMarkers) {
            t.renderer.material.color = cc;
        }
    }

    private void SetWalkableMarkerPositions() {
        debugShowing = true;
        for (int i = 0; i < posList.Count; i++) {
            walkMarkers[i].position = new Vector3(posList[i][0], 0, posList[i][1]);
            walkMarkers[i].renderer.enabled = true;
        }
        // Unused markers are parked at y = -1.
        for (int i = posList.Count; i < walkMarkers.Count; i++) {
            walkMarkers[i].position = new Vector3(0, -1, 0);
            walkMarkers[i].renderer.enabled = true;
        }
    }

    /// <summary>
    /// Returns early once hidden, so repeated calls skip the loop over every renderer.
    /// </summary>
    private void ClearWalkableMarkerPositions() {
        if (!debugShowing) {
            return;
        }
        debugShowing = false;
        mMarker.renderer.enabled = false;
        for (int i = 0; i < walkMarkers.Count; i++) {
            walkMarkers[i].renderer.enabled = false;
        }
    }

    public void FixedUpdate() {
        // While dead and not a ghost, each timer expiry hides the markers and resets to Idle, so
        // the agent starts a fresh decision when it returns.
        if (!playerController.IsAlive() && !playerController.IsGhost()) {
            if (timer.Update(Time.deltaTime)) {
                mMarker.position = new Vector3(0, -1, 0);
                ClearWalkableMarkerPositions();
                timer.Reset();
                state = State.Idle;
            }
            return;
        }
        switch (state) {
            case State.Idle:
                if (timer.Update(Time.deltaTime)) {
                    // posList must be current before any of the choices below read it.
                    ArenaManager.Instance().GetWalkablePositions(transform.position, posList, false);
                    if (playerController.IsGhost()) {
                        targetPos = aiManager.GetClosestOpponent(this.transform);
                        seeker.StartPath(transform.position, targetPos, OnPathComplete);
                        action = Action.Plant;
                    } else if (aiManager.GetPositionDangerRatio(transform.position) > -1.0f) {
                        targetPos = aiManager.GetSafestPosition(transform.position, posList, 3);
                        seeker.StartPath(transform.position, targetPos, OnPathComplete);
                        action = Action.None;
                        PrintMsg(this.gameObject.name + ".safePosition: " + GetPosString(targetPos) + "\nposList: " + GetPosListString());
                    } else {
                        // Null when no power-up is reachable, which falls through to planting.
                        float[] powerupPosition = aiManager.GetClosestWalkablePowerUp(this.transform, posList, playerController.verboseOutput);

                        if (powerupPosition != null) {
                            targetPos = new Vector3(powerupPosition[0], 0, powerupPosition[1]);
                            seeker.StartPath(transform.position, targetPos, OnPathComplete);
                            action = Action.Collect;
                            PrintMsg(this.gameObject.name + ".powerupPosition: " + GetPosString(targetPos));
                        } else if (playerController.CanPlantBomb()) {
                            targetPos = aiManager.GetBestBombPosition(this.gameObject, posList, playerController.GetBombPower(), playerController.verboseOutput);
                            seeker.StartPath(transform.position, targetPos, OnPathComplete);
                            action = Action.Plant;
                            PrintMsg(this.gameObject.name + ".bombPosition: " + GetPosString(targetPos));
                        } else {
                            // Nothing to do: the timer restarts, the state stays Idle and no path
                            // is requested.
                            timer.Reset();
                            break;
                        }
                    }
                    // After a request the agent stays in Searching until OnPathComplete runs.
                    timer.Reset();
                    state = State.Searching;
                }
                break;
            case State.Searching:
                break;
            case State.Moving:
                if (path == null) {
                    state = State.Idle;
                }
                playerController.ApplyMoveInput(GetMoveVector(currentWaypoint));
                // Inside the arrival radius the agent acts at the final waypoint, drops back to
                // Idle if a collect target is gone or the path is blocked, and then advances the
                // index. The index is clamped, so with 5 waypoints it stays at 4.
                if (Vector3.Distance(transform.position, path.vectorPath[currentWaypoint]) < nextWaypointDistance) {
                    if (currentWaypoint == path.vectorPath.Count - 1) {
                        DoAction();
                    }
                    if (action == Action.Collect && ArenaManager.Instance().GetGridComponent(targetPos) != ArenaManager.GridComponent.PowerUp) {
                        state = State.Idle;
                    }
                    if (aiManager.IsPathBlocked(transform.position, path.vectorPath, currentWaypoint)) {
                        state = State.Idle;
                    }
                    currentWaypoint = Mathf.Min(currentWaypoint + 1, path.vectorPath.Count - 1);
                }
                // Stall detection: if the agent moved less than nextWaypointDistance since the
                // last check, 30 frames ago, it returns to Idle to replan.
                if (Time.frameCount % posCheckCount == 0) {
                    if (Vector3.Distance(transform.position, lastPosCheck) < nextWaypointDistance) {
                        state = State.Idle;
                    }
                    lastPosCheck = transform.position;
                }
                break;
            case State.Evading:
                // Flees using the posList gathered at the last Idle decision; it is not refreshed
                // here.
                seeker.StartPath(transform.position, aiManager.GetSafestPosition(transform.position, posList, 3), OnPathComplete);
                action = Action.None;
                state = State.Searching;
                break;
        }
    }
    /// <summary>
    /// None returns to Idle, and Plant drops a bomb and switches to Evading; any other action
    /// leaves the state unchanged.
    /// </summary>
    private void DoAction() {
        switch (action) {
            case Action.None:
                state = State.Idle;
                break;
            case Action.Plant:
                playerController.ApplyPlantBomb();
                state = State.Evading;
                break;
        }

    }

    /// <summary>
    /// Leaves the current path and the markers as they are.
    /// </summary>
    public void Reset() {
        state = State.Idle;
        action = Action.None;
    }

    private Vector3 GetMoveVector(int curWP) {
        // Normalised before y is zeroed, so the horizontal part is shorter than 1 when the
        // waypoint differs in height.
        Vector3 move = (path.vectorPath[curWP] - transform.position).normalized;
        move.y = 0;
        return move;
    }

    /// <summary>
    /// Only x and z are printed.
    /// </summary>
    private string GetPosString(Vector3 v) {
        return "[" + v.x + ", " + v.z + "]";
    }

    /// <summary>
    /// Logs only when the controller's verboseOutput is set.
    /// </summary>
    private void PrintMsg(string msg) {
        if (playerController.verboseOutput) {
            print(msg);
        }
    }

    private string GetPosListString() {
        string str = string.Empty;
        foreach (float[] f in posList) {
            str += "[" + f[0] + "," + f[1] + "]";
        }
        return str;
    }

}
