/*
 * Checks that the game opens on the start screen, that Scene.Status begins with the current menu,
 * and that moving between the main and settings menus hides and shows the main canvas.
 */
using UnityEngine;
using Xunit;

public class MenuTests : GameTest
{
    [Fact]
    public void StartsOnTheMainMenuAndAClickOpensAnother()
    {
        Assert.Equal(MenuManager.Menu.StartScreen, MenuManager.Instance.CurrentMenu);
        Assert.StartsWith("menu: StartScreen", Scene.Status());

        MenuManager.Instance.ShowSettingsMenu();
        Engine.Frame();
        Assert.Equal(MenuManager.Menu.Settings, MenuManager.Instance.CurrentMenu);
        Assert.True(Object.FindObjectOfType<MainMenuState>().GetComponent<Canvas>().enabled == false);

        // Going back needs no frame; the canvas is enabled again at once.
        MenuManager.Instance.ShowMainMenu();
        Assert.Equal(MenuManager.Menu.StartScreen, MenuManager.Instance.CurrentMenu);
        Assert.True(Object.FindObjectOfType<MainMenuState>().GetComponent<Canvas>().enabled);
    }
}
