/*
 * Plays the game through the same GameScene that the console player loads: each test drives the
 * HUD and the turn controller as a user would, then checks the drawn objects and the board state.
 * Start seeds Random with 1, builds a fresh scene and runs frames until start-up has finished.
 * Clicks and Repair take effect at once, but after Transmit or a key press, RunFrames must run
 * before the turn's moves reach the drawn objects. Drawn objects are found by their clone names
 * under the game container and compared with board cells through CellCentre.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The game's jobs, played through the scene that the player loads.
/// </summary>
public class GameTests
{
    /// <summary>
    /// Seed 1 makes the kraken's spawn cell and moves the same on every run, and RunFrames lets
    /// Start and any start-up coroutine finish before the test looks at the scene.
    /// </summary>
    private static GameScene Start()
    {
        Random.InitState(1);
        GameScene scene = new GameScene();
        scene.RunFrames();
        return scene;
    }

    /// <summary>
    /// Instantiate names each copy after its prefab plus "(Clone)", and the result keeps the
    /// container's child order, so index 0 of the divers is diver 0.
    /// </summary>
    private static GameObject[] Objects(GameScene scene, string name)
    {
        return Enumerable.Range(0, scene.gameContainer.childCount).Select(i => scene.gameContainer.GetChild(i).gameObject)
            .Where(obj => obj.name == name).ToArray();
    }

    /// <summary>
    /// Maps a board cell to the local position where its object is drawn, for example cell (6,2)
    /// gives (1.5, -4, 0).
    /// </summary>
    private static Vector3 CellCentre(Vector2Int cell) => new Vector3(cell.x - 4.5f, cell.y - 6f, 0);

    /// <summary>
    /// The button sprites are named closed, forward, left and right in GameScene, so the returned
    /// name shows the slot's command.
    /// </summary>
    private static string Icon(GameScene scene, int row, int col) => scene.hud.GetActionButton(row, col).GetComponent<Image>().sprite.name;

    [Fact]
    public void StartDrawsTheDiversTheTreasureAndClosedButtons()
    {
        GameScene scene = Start();
        BoardState board = scene.turnController.board;
        GameObject[] divers = Objects(scene, "Diver(Clone)");
        Assert.Equal(3, divers.Length);
        for (int i = 0; i < 3; i++)
        {
            Assert.True(divers[i].activeSelf);
            Assert.Equal(CellCentre(board.divers[i].gridPosition), divers[i].transform.localPosition);
        }
        // Diver 2 starts facing West and is drawn turned 180 degrees about the z axis, the same
        // angle a left turn from North gives in the end-turn test.
        Assert.Equal(Quaternion.AngleAxis(180, Vector3.forward), divers[2].transform.localRotation);
        Assert.Equal(CellCentre(board.endLoc), Objects(scene, "Treasure(Clone)").Single().transform.localPosition);
        Vector3[] walls = Objects(scene, "VerticalWall(Clone)").Concat(Objects(scene, "HorizontalWall(Clone)"))
            .Select(wall => wall.transform.localPosition).ToArray();
        // A distinct count equal to the total count means no two walls were drawn at the same
        // spot.
        Assert.Equal(49, walls.Distinct().Count());
        Assert.Equal(49, walls.Length);
        Assert.Equal(7, walls.Count(wall => wall.y == 0.5f));
        for (int i = 0; i < 3; i++)
        {
            for (int j = 0; j < 5; j++) Assert.Equal("closed", Icon(scene, i, j));
        }
    }

    [Fact]
    public void ClickCyclesTheCommandAndClearsTheSlotForOtherDivers()
    {
        GameScene scene = Start();
        string[] icons = new string[4];
        for (int i = 0; i < 4; i++)
        {
            scene.hud.GetActionButton(0, 2).Click();
            icons[i] = Icon(scene, 0, 2);
        }
        // One click moves a slot through None, Forwards, RotateLeft, RotateRight and back to None.
        Assert.Equal(new[] { "forward", "left", "right", "closed" }, icons);

        // A slot holds a command for one diver only: setting diver 1's slot 2 puts diver 0's slot
        // 2 back to closed and None.
        scene.hud.GetActionButton(0, 2).Click();
        scene.hud.GetActionButton(1, 2).Click();
        Assert.Equal("closed", Icon(scene, 0, 2));
        Assert.Equal(DiverCommandType.None, scene.hud.GetActionButton(0, 2).State);
        Assert.Equal("forward", Icon(scene, 1, 2));
    }

    [Fact]
    public void TransmitFillsTheBufferAndMovesTheDivers()
    {
        GameScene scene = Start();
        scene.hud.GetActionButton(0, 0).Click();
        scene.hud.GetActionButton(2, 3).Click();
        scene.hud.GetActionButton(2, 3).Click();
        scene.hud.Transmit();
        // The turn runs in a coroutine, so its moves show only once RunFrames has finished it.
        scene.RunFrames();

        DiverCommand[] buffer = scene.turnController.board.commandBuffer;
        // The buffer is indexed by slot: diver 0's forward lands in slot 0 and diver 2's two
        // clicks in column 3 give RotateLeft in slot 3, with None left in the unset slots.
        Assert.Equal(new[] { DiverCommandType.Forwards, DiverCommandType.None, DiverCommandType.None, DiverCommandType.RotateLeft, DiverCommandType.None },
            buffer.Select(command => command.type));
        Assert.Equal(0, buffer[0].diverId);
        Assert.Equal(2, buffer[3].diverId);
        // Diver 0 starts at (6,1) facing North, so one Forwards puts it at (6,2), drawn at (1.5,
        // -4, 0).
        Assert.Equal(CellCentre(new Vector2Int(6, 2)), Objects(scene, "Diver(Clone)")[0].transform.localPosition);
    }

    [Fact]
    public void KrakenAppearsAfterTheSpawnDelay()
    {
        GameScene scene = Start();
        GameObject kraken = Objects(scene, "Enemy(Clone)").Single();
        // With EnemySpawnDelay set to 3 in GameScene, the kraken stays hidden before each of the
        // first three transmits and is active and shown after the third.
        for (int turn = 1; turn <= 3; turn++)
        {
            Assert.False(kraken.activeSelf);
            scene.hud.Transmit();
            scene.RunFrames();
        }
        BoardState board = scene.turnController.board;
        Assert.True(board.enemy.active);
        Assert.Contains(board.enemy.gridPosition, board.enemySpawnLocations);
        Assert.True(kraken.activeSelf);
        // The drawn kraken sits on the centre of its board cell, which is one of the board's spawn
        // locations.
        Assert.Equal(CellCentre(board.enemy.gridPosition), kraken.transform.localPosition);
    }

    [Fact]
    public void EndTurnEarlyStopsTheSequenceButEndsTheTurn()
    {
        // Level 0 has no early end; at level 1 the rotation in slot 0 ends the turn, as the board
        // tests show for rotations at level 1.
        for (int level = 0; level < 2; level++)
        {
            GameScene scene = Start();
            scene.turnController.board.ailmentLevels[(int)AilmentType.EndTurnEarly] = level;
            // Two clicks give diver 0 RotateLeft in slot 0, and one click gives diver 1 Forwards
            // in slot 1.
            scene.hud.GetActionButton(0, 0).Click();
            scene.hud.GetActionButton(0, 0).Click();
            scene.hud.GetActionButton(1, 1).Click();
            scene.hud.Transmit();
            scene.RunFrames();
            GameObject[] divers = Objects(scene, "Diver(Clone)");
            Assert.Equal(Quaternion.AngleAxis(180, Vector3.forward), divers[0].transform.localRotation);
            // diver 1 goes forward in slot 1 only when the rotation in slot 0 didn't end the turn
            Assert.Equal(CellCentre(new Vector2Int(5, level == 0 ? 2 : 1)), divers[1].transform.localPosition);
            // The spawn delay drops from 3 to 2 at both levels, so a turn cut short still counts
            // as a whole turn.
            Assert.Equal(2, scene.turnController.EnemySpawnDelay);
        }
    }

    [Fact]
    public void RepairClearsEveryAilmentOnce()
    {
        GameScene scene = Start();
        int[] levels = scene.turnController.board.ailmentLevels;
        // Every ailment at level 2 before the first Repair.
        for (int i = 0; i < levels.Length; i++) levels[i] = 2;
        scene.hud.Repair();
        Assert.All(levels, level => Assert.Equal(0, level));
        levels[(int)AilmentType.NoDuplicates] = 1;
        // A second Repair with no turn in between leaves NoDuplicates at 1.
        scene.hud.Repair();
        Assert.Equal(1, levels[(int)AilmentType.NoDuplicates]);
    }

    [Fact]
    public void ResultShowsWinOnlyWhenADiverReachedTheTreasure()
    {
        GameScene scene = Start();
        BoardState board = scene.turnController.board;
        board.divers[1].isDead = true;
        board.divers[2].isDead = true;
        // With diver 0 still alive, no result is shown even though the other two divers are dead.
        scene.RunFrames();
        Assert.False(scene.gameResultCanvas.activeSelf);
        // From (1,6) facing West one Forwards reaches the treasure, as the board test for the
        // winner shows.
        board.divers[0].gridPosition = new Vector2Int(1, 6);
        board.divers[0].facingDir = FacingDirection.West;
        scene.hud.GetActionButton(0, 0).Click();
        scene.hud.Transmit();
        scene.RunFrames();
        Assert.True(scene.gameResultCanvas.activeSelf);
        Assert.True(scene.gameResultWin.activeSelf);
        Assert.False(scene.gameResultLose.activeSelf);

        scene = Start();
        // Every diver dead and none at the treasure gives the lose screen.
        foreach (DiverState diver in scene.turnController.board.divers) diver.isDead = true;
        scene.RunFrames();
        Assert.True(scene.gameResultCanvas.activeSelf);
        Assert.True(scene.gameResultLose.activeSelf);
        Assert.False(scene.gameResultWin.activeSelf);
    }

    [Fact]
    public void DebugKeysRunCommandsSpawnTheKrakenAndKillADiver()
    {
        GameScene scene = Start();
        // no kraken from the turns that Q, W and E run
        scene.turnController.EnemySpawnDelay = 10;
        GameObject diver = Objects(scene, "Diver(Clone)")[0];
        Press(scene, KeyCode.Q);
        Assert.Equal(CellCentre(new Vector2Int(6, 2)), diver.transform.localPosition);
        Press(scene, KeyCode.W);
        Assert.Equal(Quaternion.AngleAxis(180, Vector3.forward), diver.transform.localRotation);
        Press(scene, KeyCode.E);
        Assert.Equal(Quaternion.AngleAxis(90, Vector3.forward), diver.transform.localRotation);

        // X makes the kraken active on the board and shows its drawn object without a turn.
        Press(scene, KeyCode.X);
        Assert.True(scene.turnController.board.enemy.active);
        Assert.True(Objects(scene, "Enemy(Clone)").Single().activeSelf);

        // V kills diver 0 on the board and hides its drawn object.
        Press(scene, KeyCode.V);
        Assert.True(scene.turnController.board.divers[0].isDead);
        Assert.False(diver.activeSelf);
    }

    /// <summary>
    /// PressKey holds the key for one frame only; RunFrames runs that frame and any coroutine the
    /// key starts.
    /// </summary>
    private static void Press(GameScene scene, KeyCode key)
    {
        Input.PressKey(key);
        scene.RunFrames();
    }
}
