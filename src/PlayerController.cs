using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A player on the arena's grid. The human's (isControlled) reads keys; a computer opponent's AIBehaviour drives it
/// through ApplyMoveInput and ApplyPlantBomb. Blocks, pillars, walls and bombs stop it, but for the cells it
/// already stands on.
/// </summary>
public class PlayerController : IPlayerController
{
    public bool isControlled;
    public bool verboseOutput;
    public float speed = 3.5f;
    public GameObject bombPrefab;
    public int maxBombs = 1;
    public float bombPower = 1;

    private const float HalfSize = 0.35f;
    private int number;
    private bool alive = true;
    private bool ghost;
    private bool firstMoveDone;
    private bool plantBomb;
    private Vector3 moveInput;
    private Vector3 lastPosition;
    private EntityLibrary.CharacterType character;
    private List<BombBehaviour> bombs = new List<BombBehaviour>();

    public override EntityLibrary.CharacterType Character
    {
        get { return character; }
        set
        {
            ModelController model = GetComponent<ModelController>();
            if (model.root != null && value == character)
            {
                return;
            }
            character = value;
            if (model.root != null)
            {
                Destroy(model.root.gameObject);
            }
            GameObject m = Instantiate(EntityLibrary.Instance().GetCharacter(value).prefab);
            m.transform.SetParent(transform, false);
            model.SetNewModel(m.transform);
            model.SetColor(number);
        }
    }

    public void SetNumber(int number)
    {
        this.number = number;
        name = (isControlled ? "Player" : "AIPlayer") + number;
    }

    public int GetNumber()
    {
        return number;
    }

    public Color GetColor()
    {
        return GetComponent<ModelController>().GetBodyColor();
    }

    public override bool IsAlive()
    {
        return alive;
    }

    public override bool IsGhost()
    {
        return ghost;
    }

    public override List<BombBehaviour> GetBombList()
    {
        return bombs;
    }

    public override bool IsStandingStill()
    {
        return transform.position == lastPosition;
    }

    public void ApplyMoveInput(Vector3 move)
    {
        moveInput = move;
    }

    public void ApplyPlantBomb()
    {
        plantBomb = true;
    }

    public bool CanPlantBomb()
    {
        return bombs.Count < maxBombs;
    }

    public float GetBombPower()
    {
        return bombPower;
    }

    public void AddPowerUp(ArenaManager.PowerUp powerup)
    {
        if (powerup == ArenaManager.PowerUp.ExtraBomb)
        {
            maxBombs++;
        }
        else if (powerup == ArenaManager.PowerUp.Fire)
        {
            bombPower++;
        }
        IBDLog.Log(name + " got " + powerup, false);
    }

    public override void Kill(Vector3 dir)
    {
        if (!alive)
        {
            return;
        }
        alive = false;
        GetComponent<ModelController>().SetAlive(false);
        IBDLog.Log(name + " died", false);
    }

    /// <summary>
    /// A dead player goes on as a ghost, which still moves and plants but cannot die again.
    /// </summary>
    public void MakeGhost()
    {
        ghost = true;
        SendCallbackMessage("ghost");
    }

    /// <summary>
    /// Brings the player back alive on a cell, with no bombs and no power-ups.
    /// </summary>
    public void Respawn(Vector3 pos)
    {
        transform.position = pos;
        lastPosition = pos;
        alive = true;
        ghost = false;
        maxBombs = 1;
        bombPower = 1;
        bombs.Clear();
        GetComponent<ModelController>().SetAlive(true);
        SendCallbackMessage("respawn");
    }

    public override void RemovePlayer()
    {
        Destroy(gameObject);
    }

    void FixedUpdate()
    {
        lastPosition = transform.position;
        if (!alive && !ghost)
        {
            return;
        }
        if (isControlled)
        {
            moveInput = new Vector3((Input.GetKey(KeyCode.D) ? 1 : 0) - (Input.GetKey(KeyCode.A) ? 1 : 0), 0,
                (Input.GetKey(KeyCode.W) ? 1 : 0) - (Input.GetKey(KeyCode.S) ? 1 : 0));
            plantBomb |= Input.GetKeyDown(KeyCode.Space);
            if (!firstMoveDone && moveInput != Vector3.zero)
            {
                firstMoveDone = true;
                MenuManager.Instance.Hud.FirstMoveDone();
            }
        }
        float step = speed * Time.deltaTime;
        Move(new Vector3(moveInput.x * step, 0, 0), 2);
        Move(new Vector3(0, 0, moveInput.z * step), 0);
        moveInput = Vector3.zero;
        if (plantBomb)
        {
            plantBomb = false;
            PlantBomb();
        }
    }

    /// <summary>
    /// Moves along one axis unless that takes the player into a solid cell it did not already touch; the other
    /// axis eases toward the middle of its lane, so that the player turns into side ways.
    /// </summary>
    private void Move(Vector3 delta, int laneAxis)
    {
        if (delta == Vector3.zero)
        {
            return;
        }
        Vector3 from = transform.position, to = from + delta;
        float lane = laneAxis == 0 ? Mathf.RoundToInt(to.x) : Mathf.RoundToInt(to.z);
        float offset = (laneAxis == 0 ? to.x : to.z) - lane;
        float ease = Mathf.Min(Mathf.Abs(offset), delta.magnitude) * (offset > 0 ? 1 : -1);
        if (laneAxis == 0) to.x -= ease; else to.z -= ease;
        if (!Blocked(from, to))
        {
            transform.position = to;
        }
    }

    private bool Blocked(Vector3 from, Vector3 to)
    {
        for (int x = Mathf.RoundToInt(to.x - HalfSize); x <= Mathf.RoundToInt(to.x + HalfSize); x++)
        {
            for (int z = Mathf.RoundToInt(to.z - HalfSize); z <= Mathf.RoundToInt(to.z + HalfSize); z++)
            {
                bool touched = Mathf.Abs(from.x - x) < 0.5f + HalfSize && Mathf.Abs(from.z - z) < 0.5f + HalfSize;
                ArenaManager.GridComponent cell = ArenaManager.Instance().GetGridComponent(new Vector3(x, 0, z));
                if (!touched && cell != ArenaManager.GridComponent.Free && cell != ArenaManager.GridComponent.PowerUp)
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Plants a bomb of this player's power on its cell, if it may have one more in play and the cell has none.
    /// </summary>
    private void PlantBomb()
    {
        Vector3 cell = new Vector3(Mathf.RoundToInt(transform.position.x), 0.5f, Mathf.RoundToInt(transform.position.z));
        if (!CanPlantBomb() || ArenaManager.Instance().GetGridComponent(cell) == ArenaManager.GridComponent.Bomb)
        {
            return;
        }
        PlantBomb(cell, GetBombPower());
        NetworkManager.Instance.SendPlantedBomb(cell, GetBombPower());
    }

    /// <summary>
    /// Plants a bomb of the given power on a cell for this player, e.g. one that another program's player planted.
    /// </summary>
    public void PlantBomb(Vector3 cell, float power)
    {
        GameObject g = Instantiate(bombPrefab, cell, Quaternion.identity);
        g.transform.SetParent(ArenaManager.Instance().blocksRoot, true);
        BombBehaviour bomb = g.GetComponent<BombBehaviour>();
        bomb.player = this;
        bomb.bombMagnitude = power;
        bomb.list = AIManager.Instance().bombs;
        bomb.list.Add(bomb);
        bombs.Add(bomb);
        ArenaManager.Instance().SetGridComponent(cell, ArenaManager.GridComponent.Bomb);
    }
}
