using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Entities;
using UnityEngine;

/// <summary>
/// Plays rounds. Each builds the arena and brings the human's player and the opponents in, alive. Classic and
/// Multiplayer rounds have a time limit; in Survival and Multiplayer (where the room's opener drops them for both),
/// blocks fall from the sky. In Survival a killed opponent goes on as a ghost, and the round lasts until the human
/// dies. A round is won when the human is the last one alive (an area
/// cleared, which raises the top score), and lost when the human dies or the time runs out; then RoundFinished shows, and after it the next round or the menu.
/// </summary>
public class RoundManager : MonoBehaviour
{
    public enum GameplayType
    {
        Classic, Multiplayer, Survival
    }

    public GameplayType gameplayType;
    public GameObject humanPrefab;
    public GameObject opponentPrefab;
    public int opponents = 3;
    public float roundTime = 90;
    public float blockInterval = 2;
    public float ghostDelay = 2;
    public float finishedTime = 3;

    private bool playing;
    private int points;
    private float timeLeft;
    private Timer blockTimer;
    private PlayerController human;
    private List<PlayerController> players = new List<PlayerController>();
    private Dictionary<PlayerController, float> deadTime = new Dictionary<PlayerController, float>();

    private static RoundManager instance;

    public static RoundManager Instance()
    {
        if (instance == null)
        {
            instance = FindObjectOfType<RoundManager>();
        }
        return instance;
    }

    public PlayerController Human
    {
        get { return human; }
    }

    public bool IsPlaying()
    {
        return playing;
    }

    public void InitClassicRound()
    {
        gameplayType = GameplayType.Classic;
        StartRound(0, opponents);
    }

    public void InitSurvivalRound()
    {
        gameplayType = GameplayType.Survival;
        StartRound(0, opponents);
    }

    /// <summary>
    /// The next round of the mode last played.
    /// </summary>
    public void InitNextRound()
    {
        if (gameplayType == GameplayType.Multiplayer)
        {
            gameplayType = GameplayType.Classic;
        }
        StartRound(0, opponents);
    }

    /// <summary>
    /// A round against another program's player: both build the same arena from one seed.
    /// </summary>
    public void InitMultiplayerRound(int seed, int humanNumber)
    {
        gameplayType = GameplayType.Multiplayer;
        Random.seed = seed;
        StartRound(humanNumber, 0);
    }

    public void AddPoints(int add)
    {
        points += add;
        MenuManager.Instance.SetPoints(points);
    }

    private void StartRound(int humanNumber, int opponentCount)
    {
        ArenaManager.Instance().BuildArena();
        AIManager.Instance().bombs.Clear();
        int count = opponentCount + 1;
        for (int i = players.Count - 1; i >= 0; i--)
        {
            if (i >= count || players[i] == null)
            {
                if (players[i] != null)
                {
                    players[i].RemovePlayer();
                }
                players.RemoveAt(i);
            }
        }
        for (int i = players.Count; i < count; i++)
        {
            GameObject g = Instantiate(i == 0 ? humanPrefab : opponentPrefab);
            g.transform.SetParent(ArenaManager.Instance().playersRoot, false);
            players.Add(g.GetComponent<PlayerController>());
        }
        human = players[0];
        for (int i = 0; i < count; i++)
        {
            int number = i == 0 ? humanNumber : (humanNumber + i) % 4;
            players[i].SetNumber(number);
            players[i].Character = i == 0 ? Singleton<PersistenceManager>.Instance.State.Character : (EntityLibrary.CharacterType)Random.Range(0, EntityLibrary.Instance().characters.Length);
            players[i].Respawn(ArenaManager.Instance().GetStartPosition(number));
        }
        deadTime.Clear();
        points = 0;
        MenuManager.Instance.SetPoints(points);
        timeLeft = roundTime;
        blockTimer = new Timer(blockInterval);
        playing = true;
        IBDLog.Log("Round started: " + gameplayType + ", area " + (Singleton<PersistenceManager>.Instance.State.TopScore + 1), false);
    }

    void FixedUpdate()
    {
        if (!playing || MenuManager.Instance.CurrentMenu != MenuManager.Menu.HUD)
        {
            return;
        }
        if (gameplayType == GameplayType.Survival || (gameplayType == GameplayType.Multiplayer && human.GetNumber() == 0))
        {
            DropBlocks();
        }
        if (gameplayType == GameplayType.Survival)
        {
            TurnDeadIntoGhosts();
        }
        else
        {
            timeLeft -= Time.deltaTime;
            MenuManager.Instance.Hud.SetTimer(Mathf.Max(0, Mathf.CeilToInt(timeLeft)));
        }
        bool opponentsAlive = false;
        for (int i = 1; i < players.Count; i++)
        {
            opponentsAlive |= players[i].IsAlive();
        }
        if (!human.IsAlive() || (gameplayType != GameplayType.Survival && timeLeft <= 0))
        {
            EndRound(false);
        }
        else if (gameplayType != GameplayType.Survival && players.Count > 1 && !opponentsAlive)
        {
            EndRound(true);
        }
    }

    private void DropBlocks()
    {
        if (!blockTimer.Update(Time.deltaTime))
        {
            return;
        }
        blockTimer.Reset();
        List<float[]> cells = new List<float[]>();
        ArenaManager.Instance().GetWalkablePositions(human.transform.position, cells, false);
        float[] cell = cells[Random.Range(0, cells.Count)];
        ArenaManager.PowerUp powerup = ArenaManager.Instance().RandomPowerUp();
        ArenaManager.Instance().DropBlock(cell[0], cell[1], powerup, gameplayType == GameplayType.Survival && Random.value < 0.2f);
        NetworkManager.Instance.SendSpawnBlock(cell[0], cell[1], powerup);
    }

    private void TurnDeadIntoGhosts()
    {
        for (int i = 1; i < players.Count; i++)
        {
            PlayerController p = players[i];
            if (!p.IsAlive() && !p.IsGhost())
            {
                float time;
                deadTime.TryGetValue(p, out time);
                deadTime[p] = time += Time.deltaTime;
                if (time >= ghostDelay)
                {
                    p.MakeGhost();
                }
            }
        }
    }

    /// <summary>
    /// Ends the round: the bombs in play go quiet, a win clears the area, and RoundFinished shows.
    /// </summary>
    public void EndRound(bool won)
    {
        playing = false;
        foreach (BombBehaviour bomb in AIManager.Instance().bombs)
        {
            bomb.SetEnabled(false);
        }
        PersistentState state = Singleton<PersistenceManager>.Instance.State;
        if (won && gameplayType != GameplayType.Multiplayer)
        {
            state.TopScore++;
            FindObjectOfType<MainMenuState>().SetTopScore(state.TopScore);
            NetworkManager.Instance.ReportScore(state.TopScore);
        }
        IBDLog.Log("Round over: " + (won ? "won" : "lost") + (gameplayType == GameplayType.Survival ? ", points " + points : "") + ", top " + state.TopScore, false);
        MenuManager.Instance.ShowRoundFinished();
        StartCoroutine(AfterRound(won));
    }

    private IEnumerator AfterRound(bool won)
    {
        yield return new WaitForSeconds(finishedTime);
        if (won && gameplayType != GameplayType.Multiplayer)
        {
            MenuManager.Instance.ShowNoneMenu();
            InitNextRound();
        }
        else
        {
            GameManager.Instance().ShowMenuAfterRound();
        }
    }
}
