using UnityEngine;

/// <summary>
/// Multiplayer rounds against another program's player, and the leaderboard.
/// </summary>
public class NetworkManager : MonoBehaviour
{
    private static NetworkManager instance;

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

    public void StartupMultiplayer()
    {
    }

    public void ShowLeaderboardUI()
    {
    }

    public void ReportScore(int score)
    {
    }
}
