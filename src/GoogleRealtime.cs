using UnityEngine;

/// <summary>
/// Sign-in, rooms and invitations, and the bytes of the messages between the players of a room.
/// </summary>
public class GoogleRealtime : MonoBehaviour
{
    public bool IsAuthenticated()
    {
        return false;
    }

    public void Authenticate()
    {
    }

    public void SignOut()
    {
    }

    public void AcceptInvites()
    {
    }
}
