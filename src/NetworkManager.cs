using System;
using System.Collections.Generic;
using System.IO;
using GooglePlayGames;
using UnityEngine;

/// <summary>
/// Multiplayer rounds against another program's player, and the leaderboard. The room's opener sends the seed, so
/// that both build one arena; then each side sends its human's spawn, moves, bombs and death, and its dropped blocks.
/// The other player is a NetworkPlayer here; blasts pass it by, as each side decides its own human's death.
/// </summary>
public class NetworkManager : MonoBehaviour
{
    /// <summary>
    /// The type bytes that the messages of Messages.cs start with.
    /// </summary>
    public const byte PositionUpdateType = 1, PlayerDiedType = 2, PlantedBombType = 3, RandomSyncType = 4,
        PlayerSpawnedType = 5, SpawnBlockType = 6;

    private static NetworkManager instance;
    private GoogleRealtime realtime;
    private bool playing;
    private PlayerController networkPlayer;
    private Vector3 networkCell;

    public static NetworkManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<NetworkManager>();
            }
            return instance;
        }
    }

    void Awake()
    {
        realtime = FindObjectOfType<GoogleRealtime>();
    }

    /// <summary>
    /// Signs in and finds a quick match of two; the round starts once the other player is in.
    /// </summary>
    public void StartupMultiplayer()
    {
        if (!realtime.IsAuthenticated())
        {
            realtime.Authenticate();
        }
        realtime.CreateQuickGame();
    }

    /// <summary>
    /// The other player is in: the room's opener picks the seed and starts the round, the other waits for it.
    /// </summary>
    public void OnRoomConnected(bool opener)
    {
        if (opener)
        {
            int seed = (int)DateTime.Now.Ticks;
            realtime.SendMessageToAll(Encode(new RandomSync { type = RandomSyncType, randseed = seed }));
            StartRound(seed, 0);
        }
    }

    private void StartRound(int seed, int humanNumber)
    {
        MenuManager.Instance.ShowNoneMenu();
        RoundManager.Instance().InitMultiplayerRound(seed, humanNumber);
        playing = true;
        PlayerController human = RoundManager.Instance().Human;
        realtime.SendMessageToAll(Encode(new PlayerSpawned { type = PlayerSpawnedType, pos = human.transform.position,
            rot = human.transform.rotation, characterType = (byte)human.Character }));
    }

    /// <summary>
    /// Acts on a message from the other program; outside a multiplayer round only on a RandomSync, which starts one.
    /// </summary>
    public void OnMessage(byte[] data)
    {
        object message = Decode(data);
        if (!playing && !(message is RandomSync))
        {
            return;
        }
        if (message is RandomSync sync)
        {
            StartRound(sync.randseed, 1);
        }
        else if (message is PlayerSpawned spawned)
        {
            GameObject g = Instantiate(RoundManager.Instance().opponentPrefab);
            DestroyImmediate(g.GetComponent<AIBehaviour>());
            g.transform.SetParent(ArenaManager.Instance().playersRoot, false);
            networkPlayer = g.GetComponent<PlayerController>();
            networkPlayer.SetNumber(1 - RoundManager.Instance().Human.GetNumber());
            networkPlayer.name = "NetworkPlayer" + networkPlayer.GetNumber();
            networkPlayer.Character = (EntityLibrary.CharacterType)spawned.characterType;
            networkPlayer.Respawn(spawned.pos);
            networkPlayer.transform.rotation = spawned.rot;
            networkCell = spawned.pos;
        }
        else if (message is PositionUpdate move)
        {
            networkPlayer.transform.position = move.pos;
            networkPlayer.transform.rotation = move.rot;
            Vector3 cell = new Vector3(Mathf.RoundToInt(move.pos.x), 0, Mathf.RoundToInt(move.pos.z));
            if (cell != networkCell)
            {
                networkCell = cell;
                IBDLog.Log(networkPlayer.name + " walked onto " + cell, false);
            }
        }
        else if (message is PlantedBomb bomb)
        {
            networkPlayer.PlantBomb(bomb.pos, bomb.mag);
            IBDLog.Log(networkPlayer.name + " planted a bomb on " + bomb.pos, false);
        }
        else if (message is PlayerDied)
        {
            networkPlayer.Kill(Vector3.zero);
            if (RoundManager.Instance().IsPlaying())
            {
                RoundManager.Instance().EndRound(true);
            }
        }
        else if (message is SpawnBlock block)
        {
            ArenaManager.Instance().DropBlock(block.x, block.z, (ArenaManager.PowerUp)block.powerUp, false);
        }
    }

    /// <summary>
    /// Sends the human's moves; once the round is over, the human's death if it died, and the other player goes.
    /// </summary>
    void Update()
    {
        if (!playing)
        {
            return;
        }
        PlayerController human = RoundManager.Instance().Human;
        if (!human.IsStandingStill())
        {
            realtime.SendMessageToAll(Encode(new PositionUpdate { type = PositionUpdateType, pos = human.transform.position, rot = human.transform.rotation }));
        }
        if (!RoundManager.Instance().IsPlaying() || RoundManager.Instance().gameplayType != RoundManager.GameplayType.Multiplayer)
        {
            if (!human.IsAlive())
            {
                realtime.SendMessageToAll(Encode(new PlayerDied { type = PlayerDiedType }));
            }
            playing = false;
            if (networkPlayer != null)
            {
                networkPlayer.RemovePlayer();
            }
        }
    }

    /// <summary>
    /// A bomb that the human planted in a multiplayer round goes off on the other side too.
    /// </summary>
    public void SendPlantedBomb(Vector3 cell, float mag)
    {
        if (playing)
        {
            realtime.SendMessageToAll(Encode(new PlantedBomb { type = PlantedBombType, pos = cell, mag = mag }));
        }
    }

    /// <summary>
    /// A block dropped on this side in a multiplayer round drops on the other side too (there, a breakable one).
    /// </summary>
    public void SendSpawnBlock(float x, float z, ArenaManager.PowerUp powerup)
    {
        if (playing)
        {
            realtime.SendMessageToAll(Encode(new SpawnBlock { type = SpawnBlockType, powerUp = (byte)powerup, x = x, z = z }));
        }
    }

    public void ShowLeaderboardUI()
    {
        List<int> scores = Leaderboard.LoadScores();
        IBDLog.Log("Leaderboard: " + (scores.Count == 0 ? "no scores" : string.Join(", ", scores)), false);
    }

    public void ReportScore(int score)
    {
        Leaderboard.ReportScore(score);
    }

    /// <summary>
    /// The bytes of a message of Messages.cs: its fields in order, the type byte first, floats little-endian.
    /// </summary>
    public static byte[] Encode(object message)
    {
        MemoryStream stream = new MemoryStream();
        BinaryWriter w = new BinaryWriter(stream);
        switch (message)
        {
            case PositionUpdate m: w.Write(m.type); Write(w, m.pos); Write(w, m.rot); break;
            case PlayerDied m: w.Write(m.type); break;
            case PlantedBomb m: w.Write(m.type); Write(w, m.pos); w.Write(m.mag); break;
            case RandomSync m: w.Write(m.type); w.Write(m.randseed); break;
            case PlayerSpawned m: w.Write(m.type); Write(w, m.pos); Write(w, m.rot); w.Write(m.characterType); break;
            case SpawnBlock m: w.Write(m.type); w.Write(m.powerUp); w.Write(m.x); w.Write(m.z); break;
        }
        return stream.ToArray();
    }

    /// <summary>
    /// The message that Encode made these bytes of; null for an unknown type byte.
    /// </summary>
    public static object Decode(byte[] data)
    {
        BinaryReader r = new BinaryReader(new MemoryStream(data));
        byte type = r.ReadByte();
        switch (type)
        {
            case PositionUpdateType: return new PositionUpdate { type = type, pos = ReadVector3(r), rot = ReadQuaternion(r) };
            case PlayerDiedType: return new PlayerDied { type = type };
            case PlantedBombType: return new PlantedBomb { type = type, pos = ReadVector3(r), mag = r.ReadSingle() };
            case RandomSyncType: return new RandomSync { type = type, randseed = r.ReadInt32() };
            case PlayerSpawnedType: return new PlayerSpawned { type = type, pos = ReadVector3(r), rot = ReadQuaternion(r), characterType = r.ReadByte() };
            case SpawnBlockType: return new SpawnBlock { type = type, powerUp = r.ReadByte(), x = r.ReadSingle(), z = r.ReadSingle() };
        }
        return null;
    }

    private static void Write(BinaryWriter w, Vector3 v)
    {
        w.Write(v.x);
        w.Write(v.y);
        w.Write(v.z);
    }

    private static void Write(BinaryWriter w, Quaternion q)
    {
        w.Write(q.x);
        w.Write(q.y);
        w.Write(q.z);
        w.Write(q.w);
    }

    private static Vector3 ReadVector3(BinaryReader r)
    {
        return new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
    }

    private static Quaternion ReadQuaternion(BinaryReader r)
    {
        return new Quaternion(r.ReadSingle(), r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
    }
}
