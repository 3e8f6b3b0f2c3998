/*
 * Checks bombs, blasts, falling blocks and pick-ups in an arena with no breakable blocks and no
 * opponents. StartEmptyRound sets both counts to zero before starting a classic round. Place then
 * spawns objects at height 0.5 and marks their grid cells, and Cell reads a cell back at height 0.
 * Each test sets up a layout, runs the engine for set times and checks the scene and grid at fixed
 * points in the bomb's lifetime.
 */
using UnityEngine;
using Xunit;

public class ArenaTests : GameTest
{
    ArenaManager arena { get { return ArenaManager.Instance(); } }
    PlayerController human;

    // A round with the human alone in an arena of walls and pillars.
    void StartEmptyRound()
    {
        // Both settings must be changed before StartClassicMode, because that call builds the
        // arena and the players.
        arena.blockChance = 0;
        RoundManager.Instance().opponents = 0;
        Object.FindObjectOfType<MainMenuState>().StartClassicMode();
        Engine.Frame();
        human = RoundManager.Instance().Human;
    }

    GameObject Place(GameObject prefab, float x, float z, ArenaManager.GridComponent cell)
    {
        // Spawning and marking the grid in one step keeps the game logic's view of the cell in
        // line with the scene.
        GameObject g = Object.Instantiate(prefab, new Vector3(x, 0.5f, z), Quaternion.identity);
        arena.SetGridComponent(g.transform.position, cell);
        return g;
    }

    ArenaManager.GridComponent Cell(float x, float z)
    {
        return arena.GetGridComponent(new Vector3(x, 0, z));
    }

    [Fact]
    public void ABombCountsDownThenItsBlastBreaksKillsAndSetsOffUntilStopped()
    {
        StartEmptyRound();
        // Power 2 reaches two cells each way from (1, 1), far enough for the block at (3, 1) and
        // for the human once at (1, 3).
        human.bombPower = 2;
        BlockBehavior broken = Place(arena.blockPrefab, 3, 1, ArenaManager.GridComponent.Block).GetComponent<BlockBehavior>();
        broken.powerup = ArenaManager.PowerUp.Fire;
        // The blocks at (4, 1) and (2, 3) must survive, which shows that the blast stops at the
        // first block it meets.
        GameObject behindBlock = Place(arena.blockPrefab, 4, 1, ArenaManager.GridComponent.Block);
        GameObject behindPillar = Place(arena.blockPrefab, 2, 3, ArenaManager.GridComponent.Block);
        Input.held.Add(KeyCode.Space);
        Engine.Frame();
        Input.held.Clear();
        BombBehaviour bomb = human.GetBombList()[0];
        // Holding W for 0.56 seconds, at the 3.5 units per second the AI test also shows, moves
        // the human about 2 cells, from z = 1 to z = 3.
        Input.held.Add(KeyCode.W);
        Engine.Run(0.56f);
        Input.held.Clear();
        Assert.Equal(3, Mathf.RoundToInt(human.transform.position.z));
        // A second bomb at (2, 1) with magnitude 2 sits in the first blast's path, so it is set
        // off by the first bomb.
        BombBehaviour other = Place(human.bombPrefab, 2, 1, ArenaManager.GridComponent.Bomb).GetComponent<BombBehaviour>();
        other.bombMagnitude = 2;

        // At 2.2 seconds the first bomb still waits. By 2.7 seconds it has gone off and set off
        // the other, replaced the broken block with its Fire pick-up and killed the human.
        Engine.Run(2.2f);
        Assert.Equal(BombBehaviour.State.Idle, bomb.state);
        Assert.Equal(ArenaManager.GridComponent.Bomb, Cell(1, 1));
        Engine.Run(0.5f);
        Assert.NotEqual(BombBehaviour.State.Idle, other.state);
        Assert.True(broken == null);
        Assert.Equal(ArenaManager.GridComponent.PowerUp, Cell(3, 1));
        Assert.NotNull(GameObject.Find("PickUpFire(Clone)"));
        Assert.False(behindBlock == null);
        Assert.False(behindPillar == null);
        Assert.False(human.IsAlive());
        // Two seconds later both bombs are gone, their cells are Free again, and the bomb lists
        // held by the player and the AI manager are empty.
        Engine.Run(2f);
        Assert.True(bomb == null);
        Assert.Equal(ArenaManager.GridComponent.Free, Cell(1, 1));
        Assert.Equal(ArenaManager.GridComponent.Free, Cell(2, 1));
        Assert.Empty(human.GetBombList());
        Assert.Empty(AIManager.Instance().bombs);
    }

    [Fact]
    public void AFallingBlockCrushesWhatIsBelowAndThenStandsInTheGrid()
    {
        StartEmptyRound();
        BombBehaviour bomb = Place(human.bombPrefab, 3, 1, ArenaManager.GridComponent.Bomb).GetComponent<BombBehaviour>();
        // A 60-second timer stops the bomb from going off by itself, so any change in its state
        // comes from the block landing on it.
        bomb.timer = new Timer(60);
        GameObject pickup = Place(arena.powerupDict[ArenaManager.PowerUp.Fire], 5, 1, ArenaManager.GridComponent.PowerUp);
        BlockBehavior landed = Place(arena.blockPrefab, 7, 1, ArenaManager.GridComponent.Block).GetComponent<BlockBehavior>();
        landed.powerup = ArenaManager.PowerUp.ExtraBomb;
        // The last argument marks a dropped block as unbreakable, as the check on (9, 1) expects;
        // the block at (1, 1) falls on the human.
        arena.DropBlock(1, 1, ArenaManager.PowerUp.None, false);
        arena.DropBlock(9, 1, ArenaManager.PowerUp.None, true);
        BlockBehavior onBomb = arena.DropBlock(3, 1, ArenaManager.PowerUp.None, false);
        arena.DropBlock(5, 1, ArenaManager.PowerUp.None, false);
        arena.DropBlock(7, 1, ArenaManager.PowerUp.None, false);

        // The human is still alive after 3 seconds and dead by 4.5, so blocks land between those
        // times.
        Engine.Run(3f);
        Assert.True(human.IsAlive());
        Engine.Run(1.5f);
        Assert.False(human.IsAlive());
        Assert.NotEqual(BombBehaviour.State.Idle, bomb.state);
        // The block that lands on the bomb survives and sets the bomb off, while the pick-up and
        // the block at (7, 1) are crushed; the crushed block leaves no ExtraBomb pick-up.
        Assert.False(onBomb == null);
        Assert.True(pickup == null);
        Assert.True(landed == null);
        Assert.Null(GameObject.Find("PickUpExtraBomb(Clone)"));
        Assert.Equal(ArenaManager.GridComponent.BlockUnbreakable, Cell(9, 1));
        Assert.Equal(ArenaManager.GridComponent.Block, Cell(1, 1));
        Assert.Equal(ArenaManager.GridComponent.Block, Cell(3, 1));
        Assert.Equal(ArenaManager.GridComponent.Block, Cell(5, 1));
        Assert.Equal(ArenaManager.GridComponent.Block, Cell(7, 1));
    }

    [Fact]
    public void APlayerWalkingOntoAPickUpGetsItsPower()
    {
        StartEmptyRound();
        // The ExtraBomb pick-up is placed one cell to the right of the human at (1, 1).
        Place(arena.powerupDict[ArenaManager.PowerUp.ExtraBomb], 2, 1, ArenaManager.GridComponent.PowerUp);
        Assert.False(human.CanPlantBomb() && human.GetBombList().Count == 1);
        Input.held.Add(KeyCode.D);
        // Holding D for 0.4 seconds moves about 1.4 units, across (2, 1); the extra frame lets the
        // pick-up be taken.
        Engine.Run(0.4f);
        Input.held.Clear();
        Engine.Frame();
        Assert.Equal(2, human.maxBombs);
        Assert.Equal(ArenaManager.GridComponent.Free, Cell(2, 1));
        Assert.Null(GameObject.Find("PickUpExtraBomb(Clone)"));
    }

    [Fact]
    public void TheBlastReachesItsRowAndColumnAsFarAsItsMagnitude()
    {
        // The blast reaches only along the bomb's row and column, up to its magnitude. So (5, 3.2)
        // at 1.8 counts, while (8, 5) at 3 and the diagonal (6, 6) do not.
        Vector3 bomb = new Vector3(5, 0, 5);
        Assert.True(BombBehaviour.InBlastPosition(new Vector3(7, 0, 5), bomb, 2));
        Assert.True(BombBehaviour.InBlastPosition(new Vector3(5, 0, 3.2f), bomb, 2));
        Assert.False(BombBehaviour.InBlastPosition(new Vector3(8, 0, 5), bomb, 2));
        Assert.False(BombBehaviour.InBlastPosition(new Vector3(6, 0, 6), bomb, 2));
    }
}
