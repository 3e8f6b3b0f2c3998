/*
 * Plays rounds through the main menu and HUD and checks each mode's HUD, the end of lost and won
 * rounds, the ad reward cooldown and the pause countdown. Assertions read the menu, the HUD and
 * the saved state. SetTime moves a private timestamp in the saved state into the past, so
 * cooldowns can be tested without waiting.
 */
using System;
using System.Reflection;
using Assets.Scripts.Entities;
using UnityEngine;
using Xunit;

public class RoundTests : GameTest
{
    HUDState Hud { get { return MenuManager.Instance.Hud; } }
    MainMenuState Main { get { return UnityEngine.Object.FindObjectOfType<MainMenuState>(); } }
    PersistentState State { get { return Singleton<PersistenceManager>.Instance.State; } }

    /// <summary>
    /// Reflection writes the private DateTime field as UtcNow minus minutesAgo. If the field name
    /// does not match, GetField returns null and SetValue throws.
    /// </summary>
    public static void SetTime(PersistentState state, string field, double minutesAgo)
    {
        typeof(PersistentState).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(state, DateTime.UtcNow.AddMinutes(-minutesAgo));
    }

    [Fact]
    public void PlayClassicAndSurvivalStartARoundWithTheHudOfTheirMode()
    {
        // Classic mode shows a 60-second round timer, hides points, starts with 0 gold and has
        // four players.
        Main.StartClassicMode();
        Engine.Frame();
        Assert.Equal(MenuManager.Menu.HUD, MenuManager.Instance.CurrentMenu);
        Assert.True(Hud.roundTimer.gameObject.activeSelf);
        Assert.Equal("60", Hud.roundTimer.text);
        Assert.False(Hud.Points.gameObject.activeSelf);
        Assert.Equal("0G", Hud.Gold.text);
        Assert.Equal(4, UnityEngine.Object.FindObjectsOfType<PlayerController>().Length);

        Hud.MainMenuShortcut();
        Assert.Equal(MenuManager.Menu.StartScreen, MenuManager.Instance.CurrentMenu);
        // Survival hides the timer, shows points, and after 2.1 seconds at least one block is
        // still falling.
        Main.StartSurvivalMode();
        Engine.Run(2.1f);
        Assert.False(Hud.roundTimer.gameObject.activeSelf);
        Assert.True(Hud.Points.gameObject.activeSelf);
        Assert.Contains(UnityEngine.Object.FindObjectsOfType<BlockBehavior>(), b => !b.isFinishedLanding);

        Hud.MainMenuShortcut();
        // After a survival round, Play starts Survival again.
        Main.Play();
        Engine.Frame();
        Assert.Equal(RoundManager.GameplayType.Survival, RoundManager.Instance().gameplayType);
        Assert.Equal(MenuManager.Menu.HUD, MenuManager.Instance.CurrentMenu);
    }

    [Fact]
    public void ALostRoundShowsItsEndThenTheFreePrizeWhenDueElseTheMenu()
    {
        // A 2-second round ends by timeout at 2.1 seconds, and 3 seconds later a fresh state sends
        // the player to the free prize menu.
        RoundManager.Instance().roundTime = 2;
        Main.StartClassicMode();
        Engine.Run(2.1f);
        Assert.Equal(MenuManager.Menu.RoundFinished, MenuManager.Instance.CurrentMenu);
        Engine.Run(3f);
        Assert.Equal(MenuManager.Menu.RandomPrize, MenuManager.Instance.CurrentMenu);

        // Once the prize is marked as shown, the next lost round goes back to the start screen,
        // and losses leave the top score at 0.
        State.ShowedRandomPrizeMenu();
        Main.StartClassicMode();
        Engine.Frame();
        RoundManager.Instance().Human.Kill(Vector3.zero);
        Engine.Frame();
        Assert.Equal(MenuManager.Menu.RoundFinished, MenuManager.Instance.CurrentMenu);
        Engine.Run(3.1f);
        Assert.Equal(MenuManager.Menu.StartScreen, MenuManager.Instance.CurrentMenu);
        Assert.Equal(0, State.TopScore);
    }

    [Fact]
    public void AWonRoundRaisesTheTopScoreShowsItAndGoesOnToTheNextRound()
    {
        Main.StartClassicMode();
        Engine.Frame();
        // Killing every player that is not controlled by the human wins the round, which raises
        // the top score to 1 and shows it on the main menu.
        foreach (PlayerController p in UnityEngine.Object.FindObjectsOfType<PlayerController>())
            if (!p.isControlled) p.Kill(Vector3.zero);
        Engine.Frame();
        Assert.Equal(MenuManager.Menu.RoundFinished, MenuManager.Instance.CurrentMenu);
        Assert.Equal(1, State.TopScore);
        Assert.Equal("top 1", Main.topScore.text);
        Engine.Run(3.1f);
        Assert.Equal(MenuManager.Menu.HUD, MenuManager.Instance.CurrentMenu);
        Assert.All(UnityEngine.Object.FindObjectsOfType<PlayerController>(), p => Assert.True(p.IsAlive()));
    }

    [Fact]
    public void EarnGoldGivesTwentyOnceInFiveMinutes()
    {
        // A fresh state gives no reward. After moving the last ad back 6 minutes, only the first
        // of two calls adds 20 gold.
        Main.ShowAd();
        Assert.Equal(0, State.Gold);
        SetTime(State, "_lastAdShownUtc", 6);
        Main.ShowAd();
        Main.ShowAd();
        Assert.Equal(20, State.Gold);
        Assert.Equal("Earned 20G", Main.showAd.GetComponentInChildren<UnityEngine.UI.Text>().text);
    }

    [Fact]
    public void ThePauseScreenCountsDownAndResumesTheRound()
    {
        Main.StartClassicMode();
        Engine.Frame();
        // A pause followed by a resume opens the pause screen with time stopped and the countdown
        // at 3. The countdown still runs while timeScale is 0, and the round resumes after about 3
        // seconds.
        Engine.SendToAll("OnApplicationPause", true);
        Engine.SendToAll("OnApplicationPause", false);
        Engine.Frame();
        PauseScreenScript pause = UnityEngine.Object.FindObjectOfType<PauseScreenScript>();
        Assert.Equal(MenuManager.Menu.PauseScreen, MenuManager.Instance.CurrentMenu);
        Assert.Equal(0, Time.timeScale);
        Assert.Equal("3", pause.pauseCountdownText.text);
        Engine.Run(1.5f);
        Assert.Equal("2", pause.pauseCountdownText.text);
        Engine.Run(1.6f);
        Assert.Equal(1, Time.timeScale);
        Assert.Equal(MenuManager.Menu.HUD, MenuManager.Instance.CurrentMenu);
    }
}
