using System.Collections;
using Assets.Scripts.Entities;
using UnityEngine;

/// <summary>
/// The game's own services: the ad that earns gold, the free prize, and the pause screen's countdown when the
/// application comes back to a round.
/// </summary>
public class GameManager : MonoBehaviour
{
    public const int AdGold = 20;

    public bool drawDebugObjects;

    private static GameManager instance;

    public static GameManager Instance()
    {
        if (instance == null)
        {
            instance = FindObjectOfType<GameManager>();
        }
        return instance;
    }

    void Start()
    {
        FindObjectOfType<MainMenuState>().SetTopScore(Singleton<PersistenceManager>.Instance.State.TopScore);
    }

    /// <summary>
    /// Plays an ad that earns AdGold, at most once in five minutes.
    /// </summary>
    public void ShowAd()
    {
        PersistentState state = Singleton<PersistenceManager>.Instance.State;
        if (!state.ShouldShowEarnGold())
        {
            IBDLog.Log("No ad: the last one was less than 5 minutes ago", false);
            return;
        }
        state.ShowedAdvertisement();
        Advertisement.Show(watched =>
        {
            if (watched)
            {
                state.AddGold(AdGold);
            }
        });
    }

    /// <summary>
    /// Back from a round: the free prize where one is due, else the main menu.
    /// </summary>
    public void ShowMenuAfterRound()
    {
        if (Singleton<PersistenceManager>.Instance.State.ShouldShowFreePrize())
        {
            MenuManager.Instance.ShowRandomPrize();
        }
        else
        {
            MenuManager.Instance.ShowMainMenu();
        }
    }

    void OnApplicationPause(bool paused)
    {
        if (!paused && MenuManager.Instance.CurrentMenu == MenuManager.Menu.HUD)
        {
            StartCoroutine(PauseCountdown());
        }
    }

    /// <summary>
    /// The pause screen stops the game's time for its countdown; the HUD comes back once time runs again.
    /// </summary>
    private IEnumerator PauseCountdown()
    {
        MenuManager.Instance.ShowPauseScreen();
        yield return new WaitForSeconds(0.01f);
        MenuManager.Instance.ShowNoneMenu();
    }
}
