using GooglePlayGames;
using UnityEngine;

/// <summary>
/// Sign-in, rooms and invitations, and the bytes of the messages between the players of a room. The room is polled
/// each frame on the main thread: NetworkManager hears when the other player is in, and gets each message that comes.
/// </summary>
public class GoogleRealtime : MonoBehaviour
{
    private Room room;
    private bool connected;

    public bool IsAuthenticated()
    {
        return PlayGamesPlatform.IsAuthenticated;
    }

    public void Authenticate()
    {
        PlayGamesPlatform.Authenticate();
        IBDLog.Log("Google: signed in", false);
    }

    public void SignOut()
    {
        LeaveRoom();
        PlayGamesPlatform.SignOut();
        IBDLog.Log("Google: signed out", false);
    }

    /// <summary>
    /// Joins the room that another program opened, signing in first if need be.
    /// </summary>
    public void AcceptInvites()
    {
        if (!IsAuthenticated())
        {
            Authenticate();
        }
        Enter(Room.AcceptInvitation());
    }

    /// <summary>
    /// A quick match room of two: joins the room that another program opened, else opens one and waits.
    /// </summary>
    public void CreateQuickGame()
    {
        Enter(Room.CreateQuickGame());
    }

    private void Enter(Room next)
    {
        LeaveRoom();
        room = next;
        IBDLog.Log("Google: " + (room == null ? "no room to join" : room.IsOpener ? "opened a room, waiting for the other player" : "joined the room"), false);
    }

    public void SendMessageToAll(byte[] data)
    {
        if (connected)
        {
            room.Send(data);
        }
    }

    public void LeaveRoom()
    {
        if (room != null)
        {
            room.Leave();
        }
        room = null;
        connected = false;
    }

    void Update()
    {
        if (room == null)
        {
            return;
        }
        bool inRoom = room.IsConnected();
        if (inRoom && !connected)
        {
            connected = true;
            IBDLog.Log("Google: the other player is in the room", false);
            NetworkManager.Instance.OnRoomConnected(room.IsOpener);
        }
        byte[] data;
        while (connected && room.TryReceive(out data))
        {
            NetworkManager.Instance.OnMessage(data);
        }
        if (connected && !inRoom)
        {
            IBDLog.Log("Google: the other player left the room", false);
            LeaveRoom();
        }
    }
}
