/*
 * Checks what the saved state records for gold and characters, the character and random-character
 * screens, the random prize, and the cooldown rules. State reads the shared PersistentState
 * through the singleton manager, while the last test builds its own PersistentState. Timestamps
 * are moved into the past with RoundTests.SetTime.
 */
using Assets.Scripts.Entities;
using UnityEngine;
using Xunit;

public class ShopTests : GameTest
{
    PersistentState State { get { return Singleton<PersistenceManager>.Instance.State; } }

    [Fact]
    public void GoldAndOwnedCharactersSurviveARestart()
    {
        // Quitting saves the state to this test's own folder, and Restart rebuilds the scene,
        // which loads it again. Man is owned from the start and Woman is not.
        State.Gold = 70;
        State.SetCharacterOwned(EntityLibrary.CharacterType.Robot);
        Engine.SendToAll("OnApplicationQuit");
        Restart();
        Assert.Equal(70, State.Gold);
        Assert.True(State.IsCharacterOwned(EntityLibrary.CharacterType.Robot));
        Assert.True(State.IsCharacterOwned(EntityLibrary.CharacterType.Man));
        Assert.False(State.IsCharacterOwned(EntityLibrary.CharacterType.Woman));
    }

    [Fact]
    public void TheCharacterScreenPlaysAnOwnedCharacterAndBuysNoneUnpaid()
    {
        State.SetCharacterOwned(EntityLibrary.CharacterType.Ninja);
        MenuManager.Instance.Hud.CharacterSelection();
        CharacterSelectionScreen screen = Object.FindObjectOfType<CharacterSelectionScreen>();
        // Moving the character row left by 100 selects another character. It is unowned, so the
        // button reads BUY!, and with no gold Play neither buys it nor leaves the screen.
        screen.CharactersRoot.position += new Vector3(-100, 0, 0);
        Engine.Frame();
        Assert.Equal("BUY!", screen.buttonText.text);
        screen.Play();
        Assert.False(State.IsCharacterOwned(EntityLibrary.CharacterType.Woman));
        Assert.Equal(MenuManager.Menu.CharacterSelection, MenuManager.Instance.CurrentMenu);

        // Another 200 to the left selects the owned Ninja. Play returns to the start screen, and
        // the next round uses the Ninja model.
        screen.CharactersRoot.position += new Vector3(-200, 0, 0);
        Engine.Frame();
        Assert.Equal("OK", screen.buttonText.text);
        screen.Play();
        Assert.Equal(MenuManager.Menu.StartScreen, MenuManager.Instance.CurrentMenu);
        Object.FindObjectOfType<MainMenuState>().StartClassicMode();
        Assert.Equal(EntityLibrary.CharacterType.Ninja, RoundManager.Instance().Human.Character);
        Assert.Equal("Ninja(Clone)", RoundManager.Instance().Human.GetComponent<ModelController>().root.name);
    }

    [Fact]
    public void TheRandomCharacterMenuTakes100GoldAndOwnsTheRevealedCharacter()
    {
        State.Gold = 150;
        MenuManager.Instance.ShowRandomChar();
        RandomCharMenu menu = Object.FindObjectOfType<RandomCharMenu>();
        // The first Tap takes 100 gold at once. After 2.1 seconds the text names the character,
        // and the second Tap owns it without a further charge.
        menu.Tap();
        Assert.Equal(50, State.Gold);
        Engine.Run(2.1f);
        EntityLibrary.CharacterType revealed = (EntityLibrary.CharacterType)System.Enum.Parse(typeof(EntityLibrary.CharacterType), menu.text.text);
        menu.Tap();
        Assert.True(State.IsCharacterOwned(revealed));
        Assert.Equal(50, State.Gold);
        Assert.Equal(MenuManager.Menu.StartScreen, MenuManager.Instance.CurrentMenu);
    }

    [Fact]
    public void TheRandomPrizeAddsItsGoldOnce()
    {
        MenuManager.Instance.ShowRandomPrize();
        RandomPrizeMenu menu = Object.FindObjectOfType<RandomPrizeMenu>();
        // Starting from 0 gold, the prize adds 20 to 120 and the text shows that amount followed
        // by G. A second Tap adds nothing and returns to the start screen.
        menu.Tap();
        Engine.Run(2.1f);
        int gold = State.Gold;
        Assert.InRange(gold, 20, 120);
        Assert.Equal(gold + "G", menu.text.text);
        menu.Tap();
        Engine.Run(2f);
        Assert.Equal(gold, State.Gold);
        Assert.Equal(MenuManager.Menu.StartScreen, MenuManager.Instance.CurrentMenu);
        Assert.False(State.ShouldShowFreePrize());
    }

    [Fact]
    public void PersistentStateRulesForCharactersPrizesAdsAndRating()
    {
        PersistentState state = new PersistentState();
        state.SetCharacterOwned((EntityLibrary.CharacterType)33);
        Assert.True(state.IsCharacterOwned(1));
        Assert.False(state.IsCharacterOwned(0));

        // The free prize is due on a fresh state. After it is shown, it is not due 29 minutes
        // later but is due 31 minutes later.
        Assert.True(state.ShouldShowFreePrize());
        state.ShowedRandomPrizeMenu();
        RoundTests.SetTime(state, "_lastRandomPrizeUtc", 29);
        Assert.False(state.ShouldShowFreePrize());
        RoundTests.SetTime(state, "_lastRandomPrizeUtc", 31);
        Assert.True(state.ShouldShowFreePrize());

        // Earn gold is not due on a fresh state but is due 5.1 minutes after the last ad; showing
        // an ad resets that time.
        Assert.False(state.ShouldShowEarnGold());
        RoundTests.SetTime(state, "_lastAdShownUtc", 5.1);
        Assert.True(state.ShouldShowEarnGold());
        state.ShowedAdvertisement();
        Assert.False(state.ShouldShowEarnGold());

        // Like us is due on a fresh state, but not once a character was unlocked 11 minutes ago.
        Assert.True(state.ShouldShowLikeUs());
        RoundTests.SetTime(state, "_lastUnlockedCharacterTimeUtc", 11);
        Assert.False(state.ShouldShowLikeUs());
    }
}
