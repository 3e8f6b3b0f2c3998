/*
 * Checks that each network message survives Encode then Decode unchanged, and that incoming
 * messages passed to OnMessage drive a multiplayer round. A RandomSync and a PlayerSpawned message
 * set up the round, and later messages move the remote player, plant its bomb and end the round.
 */
using UnityEngine;
using Xunit;

public class NetworkTests : GameTest
{
    [Fact]
    public void EachMessageTurnsIntoBytesAndBack()
    {
        Vector3 pos = new Vector3(1.5f, 0.5f, -2);
        Quaternion rot = new Quaternion(0, 0.6f, 0, 0.8f);
        object[] messages =
        {
            new PositionUpdate { type = NetworkManager.PositionUpdateType, pos = pos, rot = rot },
            new PlayerDied { type = NetworkManager.PlayerDiedType },
            new PlantedBomb { type = NetworkManager.PlantedBombType, pos = pos, mag = 2 },
            new RandomSync { type = NetworkManager.RandomSyncType, randseed = -123456 },
            new PlayerSpawned { type = NetworkManager.PlayerSpawnedType, pos = pos, rot = rot, characterType = 3 },
            new SpawnBlock { type = NetworkManager.SpawnBlockType, powerUp = 2, x = 4, z = 7 },
        };
        // Assert.Equal compares the decoded object with the original, so each message type must
        // compare equal field by field.
        foreach (object m in messages)
        {
            Assert.Equal(m, NetworkManager.Decode(NetworkManager.Encode(m)));
        }
        // Fixes the wire layout of a planted-bomb message: its type byte leads, the next bytes are
        // set, and the total is 17 bytes. Any change to field order or size fails here.
        byte[] bomb = NetworkManager.Encode(messages[2]);
        Assert.Equal(new byte[] { NetworkManager.PlantedBombType, 0, 0, 0xC0, 0x3F }, bomb[..5]);
        Assert.Equal(17, bomb.Length);
    }

    [Fact]
    public void TheOtherPlayersMessagesPlayOutInTheRound()
    {
        NetworkManager network = NetworkManager.Instance;
        // After these two messages and one frame, the round is in multiplayer mode and the remote
        // player exists as NetworkPlayer0.
        network.OnMessage(NetworkManager.Encode(new RandomSync { type = NetworkManager.RandomSyncType, randseed = 7 }));
        network.OnMessage(NetworkManager.Encode(new PlayerSpawned { type = NetworkManager.PlayerSpawnedType, pos = new Vector3(1, 0, 1), rot = Quaternion.identity }));
        Engine.Frame();
        Assert.Equal(RoundManager.GameplayType.Multiplayer, RoundManager.Instance().gameplayType);
        GameObject other = GameObject.Find("NetworkPlayer0");
        Assert.NotNull(other);

        // The position update takes effect at once, with no frame in between.
        network.OnMessage(NetworkManager.Encode(new PositionUpdate { type = NetworkManager.PositionUpdateType, pos = new Vector3(1, 0, 2), rot = Quaternion.identity }));
        Assert.Equal(new Vector3(1, 0, 2), other.transform.position);

        // The remote bomb is planted on the remote player's own cell and goes off within 3.1
        // seconds, yet that player stays alive. Its death comes only from a PlayerDied message.
        network.OnMessage(NetworkManager.Encode(new PlantedBomb { type = NetworkManager.PlantedBombType, pos = new Vector3(1, 0.5f, 1), mag = 1 }));
        BombBehaviour bomb = UnityEngine.Object.FindObjectOfType<BombBehaviour>();
        Engine.Run(3.1f);
        Assert.NotEqual(BombBehaviour.State.Idle, bomb.state);
        Assert.True(other.GetComponent<PlayerController>().IsAlive());

        // PlayerDied ends the round with the human alive and shows the RoundFinished menu.
        network.OnMessage(NetworkManager.Encode(new PlayerDied { type = NetworkManager.PlayerDiedType }));
        Assert.False(other.GetComponent<PlayerController>().IsAlive());
        Assert.False(RoundManager.Instance().IsPlaying());
        Assert.True(RoundManager.Instance().Human.IsAlive());
        Assert.Equal(MenuManager.Menu.RoundFinished, MenuManager.Instance.CurrentMenu);
    }
}
