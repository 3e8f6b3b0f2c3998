/*
 * Drives the opponent AI through whole game frames and checks its moves, bombs, pick-ups, ghost
 * mode, death animation and decision helpers. Each test calls Play first, which starts a classic
 * round and keeps only one opponent, so every result can be traced to that one controller. Clear,
 * RunUntil and Blocks read and change the scene between frames, and the assertions then check what
 * the AI did.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using Grid = ArenaManager.GridComponent;

public class AITests : GameTest
{
    PlayerController human, ai;

    // A classic round with the human at (1, 1) and one opponent, at (13, 1).
    void Play()
    {
        // A fixed seed makes Unity's random numbers come out in the same order on every run.
        Random.seed = 7;
        Object.FindObjectOfType<MainMenuState>().StartClassicMode();
        human = RoundManager.Instance().Human;
        // Play assumes at least three opponents exist; the first is kept as ai and the next two
        // are removed.
        AIBehaviour[] ais = Object.FindObjectsOfType<AIBehaviour>();
        ai = ais[0].GetComponent<PlayerController>();
        ais[1].GetComponent<PlayerController>().RemovePlayer();
        ais[2].GetComponent<PlayerController>().RemovePlayer();
        // One frame runs the round with only the human and one opponent left before any test acts.
        Engine.Frame();
    }

    static void Clear(int x, int z)
    {
        // Matches the exact position at height 0.5, where blocks stand; a cell with no block there
        // is left as it is.
        foreach (BlockBehavior b in Object.FindObjectsOfType<BlockBehavior>())
            if (b.transform.position == new Vector3(x, 0.5f, z)) b.RemoveBlock();
    }

    static void RunUntil(System.Func<bool> done, float seconds)
    {
        // Checks done before each frame and adds 0.02 per frame, so a 3-second budget allows at
        // most 150 frames. Running out of time is not a failure here; the caller's assertion
        // decides.
        for (float t = 0; t < seconds && !done(); t += 0.02f) Engine.Frame();
    }

    static int Blocks()
    {
        int n = 0;
        // Walks the 15 by 13 grid with one index: x = i % 15 and z = i / 15, so i = 16 is cell (1,
        // 1). Only Grid.Block cells are counted.
        for (int i = 0; i < 15 * 13; i++)
            if (ArenaManager.Instance().GetGridComponent(new Vector3(i % 15, 0, i / 15)) == Grid.Block) n++;
        return n;
    }

    [Fact]
    public void HumanWalksWithKeysAndPlantsWithSpace()
    {
        Play();
        // Each key is held for 0.2 seconds and must move the human 0.7 units, within 0.1, along
        // its direction. The key name is the assertion message, so a failure names the direction.
        foreach (var (key, dir) in new[] { (KeyCode.W, Vector3.forward), (KeyCode.S, Vector3.back), (KeyCode.D, Vector3.right), (KeyCode.A, Vector3.left) })
        {
            Vector3 from = human.transform.position;
            Input.held.Add(key);
            Engine.Run(0.2f);
            Input.held.Clear();
            Assert.True(Vector3.Distance(human.transform.position, from + dir * 0.7f) < 0.1f, key.ToString());
        }
        // Space stays held and one frame is enough for the human's own cell to become a Bomb cell.
        Input.held.Add(KeyCode.Space);
        Engine.Frame();
        Assert.Equal(Grid.Bomb, ArenaManager.Instance().GetGridComponent(human.transform.position));
    }

    [Fact]
    public void OpponentBreaksBlocksAndOutlivesItsBombs()
    {
        Play();
        // Counts breakable blocks before ten seconds of play; the opponent must have destroyed
        // some and still be alive.
        int blocks = Blocks();
        Engine.Run(10);
        Assert.True(Blocks() < blocks);
        Assert.True(ai.IsAlive());
    }

    [Fact]
    public void OpponentCollectsAPowerUpItCanReach()
    {
        Play();
        // Empties (13, 3), two cells from the opponent. The test marks the grid cell itself so the
        // AI sees a power-up there.
        Clear(13, 3);
        Vector3 cell = new Vector3(13, 0.5f, 3);
        Object.Instantiate(ArenaManager.Instance().powerupDict[ArenaManager.PowerUp.Fire], cell, Quaternion.identity);
        ArenaManager.Instance().SetGridComponent(cell, Grid.PowerUp);
        // A Fire pick-up raises bomb power from 1 to 2, so this waits up to 3 seconds for that.
        RunUntil(() => ai.GetBombPower() > 1, 3);
        Assert.Equal(2, ai.GetBombPower());
    }

    [Fact]
    public void OpponentLeavesTheReachOfABomb()
    {
        Play();
        // The bomb is planted at (12, 1), next to the opponent, and the human is moved back at
        // once, so only the opponent is in its reach.
        human.transform.position = new Vector3(12, 0, 1);
        human.ApplyPlantBomb();
        Engine.Frame();
        human.transform.position = new Vector3(1, 0, 1);
        BombBehaviour bomb = human.GetBombList()[0];
        // The AI must be out of the blast line after 2.5 seconds and still alive a second later,
        // once the bomb has gone off.
        Engine.Run(2.5f);
        Assert.False(bomb.InBlastPosition(ai.transform.position));
        Engine.Run(1);
        Assert.True(ai.IsAlive());
    }

    [Fact]
    public void GhostGoesForTheClosestOpponentAndPlants()
    {
        Play();
        // The opponent is killed and then made a ghost; one second lets that take hold before row
        // z = 1 is opened.
        ai.Kill(Vector3.zero);
        ai.MakeGhost();
        Engine.Run(1);
        // Clearing x from 3 to 11 on row 1 opens a straight way from the ghost at (13, 1) to the
        // human at (1, 1).
        for (int x = 3; x < 12; x++) Clear(x, 1);
        RunUntil(() => ai.GetBombList().Count > 0, 8);
        // A distance under 1.1 accepts the human's cell or a direct neighbour (1 away) but not a
        // diagonal one (about 1.41 away).
        Assert.True(Vector3.Distance(ai.GetBombList()[0].transform.position, new Vector3(1, 0.5f, 1)) < 1.1f);
    }

    [Fact]
    public void KilledModelSpinsAndRespawnedStandsInItsColour()
    {
        Play();
        ModelController model = ai.GetComponent<ModelController>();
        ai.Kill(Vector3.zero);
        Engine.Frame();
        // Rotation is read one frame after the kill; 0.2 seconds later it must have changed, which
        // shows the model spins.
        Quaternion fallen = model.root.rotation;
        Engine.Run(0.2f);
        Assert.NotEqual(fallen, model.root.rotation);
        // Respawn must put the model's root back to the player's own rotation and its colour back
        // to the palette entry for its number.
        ai.Respawn(new Vector3(13, 0, 1));
        Assert.Equal(ai.transform.rotation, model.root.rotation);
        Assert.Equal(ModelController.Colors[ai.GetNumber()], ai.GetColor());
    }

    [Fact]
    public void ChoicesRestOnBlastsBlocksAndPaths()
    {
        Play();
        AIManager aim = AIManager.Instance();
        // The human plants at (1, 1) with bomb power 1 before the danger and path checks run.
        human.ApplyPlantBomb();
        Engine.Frame();
        // (3, 3) is off the bomb's row and column and must give -1, while (2, 1) on its row gives
        // a ratio from 0 to 1.
        Assert.Equal(-1, aim.GetPositionDangerRatio(new Vector3(3, 0, 3)));
        Assert.InRange(aim.GetPositionDangerRatio(new Vector3(2, 0, 1)), 0, 1);
        List<Vector3> path = new List<Vector3> { new Vector3(1, 0, 2), new Vector3(1, 0, 1), new Vector3(2, 0, 1) };
        // The same path through the bomb cell (1, 1) counts as blocked from (1, 2) but not from
        // (1, 1), the bomb's own cell.
        Assert.True(aim.IsPathBlocked(new Vector3(1, 0, 2), path, 0));
        Assert.False(aim.IsPathBlocked(new Vector3(1, 0, 1), path, 0));

        // From (13, 1): a bomb at (13, 3) breaks two blocks and leaves (12, 1) to flee to.
        ArenaManager arena = ArenaManager.Instance();
        arena.SetGridComponent(new Vector3(11, 0, 1), Grid.Block);
        arena.SetGridComponent(new Vector3(12, 0, 3), Grid.Block);
        arena.SetGridComponent(new Vector3(13, 0, 4), Grid.Block);
        arena.SetGridComponent(new Vector3(13, 0, 3), Grid.Free);
        List<float[]> cells = new List<float[]>();
        // Fills cells with the positions the opponent can walk to from (13, 1), using the grid as
        // set just above.
        arena.GetWalkablePositions(ai.transform.position, cells, false);
        // With bomb power 1, (13, 3) reaches the blocks at (12, 3) and (13, 4), and (12, 1) stays
        // free as a place to run to.
        Assert.Equal(new Vector3(13, 0, 3), aim.GetBestBombPosition(ai.gameObject, cells, 1, false));

        // A path that fails sends the opponent back to Idle to choose again.
        AIBehaviour brain = ai.GetComponent<AIBehaviour>();
        // Forcing Searching first shows that the failed path, not the starting state, is what puts
        // the AI back in Idle.
        brain.state = AIBehaviour.State.Searching;
        brain.OnPathComplete(new Pathfinding.Path { error = true });
        Assert.Equal(AIBehaviour.State.Idle, brain.state);
    }
}
