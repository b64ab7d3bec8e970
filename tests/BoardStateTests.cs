using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// The engine's frame loop, input and random numbers are shared by every test.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class BoardStateTests
{
    /// <summary>
    /// Puts the commands for diver 0 in the first slots.
    /// </summary>
    private static void Send(BoardState board, params DiverCommandType[] commands)
    {
        // Only the first commands.Length slots are set; later slots keep what the board already
        // holds.
        for (int i = 0; i < commands.Length; i++)
        {
            board.commandBuffer[i].type = commands[i];
            board.commandBuffer[i].diverId = 0;
        }
    }

    /// <summary>
    /// Sends the commands for diver 0 and runs them as the turn does.
    /// </summary>
    private static void Run(BoardState board, params DiverCommandType[] commands)
    {
        Send(board, commands);
        // The result of ExecuteCommand is ignored, so every slot runs, even after one that returns
        // false.
        for (int i = 0; i < commands.Length; i++) board.ExecuteCommand(i);
    }

    [Fact]
    public void ForwardsStopsAtWallsAndEdges()
    {
        BoardState board = new BoardState();
        // diver 0 starts at (6,1) facing North; a wall lies south of (6,3)
        Run(board, DiverCommandType.Forwards, DiverCommandType.Forwards);
        Assert.Equal(new Vector2Int(6, 2), board.divers[0].gridPosition);
        // facing East at the board's right edge
        Run(board, DiverCommandType.RotateRight, DiverCommandType.Forwards);
        Assert.Equal(new Vector2Int(6, 2), board.divers[0].gridPosition);

        // diver 2 starts at (5,0) facing West; a wall lies east of (3,0)
        board.commandBuffer[0].type = DiverCommandType.Forwards;
        board.commandBuffer[0].diverId = 2;
        // Slot 0 runs twice: west to (4,0), then the wall keeps the diver there.
        board.ExecuteCommand(0);
        board.ExecuteCommand(0);
        Assert.Equal(new Vector2Int(4, 0), board.divers[2].gridPosition);
    }

    [Fact]
    public void RotationsTurnTheDiver()
    {
        BoardState board = new BoardState();
        Run(board, DiverCommandType.RotateLeft);
        Assert.Equal(FacingDirection.West, board.divers[0].facingDir);
        Run(board, DiverCommandType.RotateRight, DiverCommandType.RotateRight);
        Assert.Equal(FacingDirection.East, board.divers[0].facingDir);
    }

    [Fact]
    public void DiverOnTheTreasureLeavesTheBoardAsWinner()
    {
        BoardState board = new BoardState();
        board.divers[0].gridPosition = new Vector2Int(1, 6);
        board.divers[0].facingDir = FacingDirection.West;
        Run(board, DiverCommandType.Forwards);
        // Reaching the treasure marks the diver both winner and dead, and moves it off the board.
        Assert.True(board.divers[0].gotToTheEnd);
        Assert.True(board.divers[0].isDead);
        Assert.True(board.divers[0].gridPosition.x < 0);
    }

    [Fact]
    public void DeadDiverDoesNotMove()
    {
        BoardState board = new BoardState();
        board.divers[0].isDead = true;
        Run(board, DiverCommandType.Forwards, DiverCommandType.RotateLeft);
        Assert.Equal(new Vector2Int(6, 1), board.divers[0].gridPosition);
        Assert.Equal(FacingDirection.North, board.divers[0].facingDir);
    }

    [Fact]
    public void KrakenStepsTowardsTheNearestLiveDiverAndKillsIt()
    {
        Random.InitState(7);
        // from (1,6) the random step stays (north and east are walls) or goes west or south;
        // then one step towards diver 1 at (1,4), not to dead diver 0 in the corner nor to far diver 2
        var pathStep = new Dictionary<Vector2Int, Vector2Int>
        {
            [new Vector2Int(1, 6)] = new Vector2Int(1, 5),
            [new Vector2Int(0, 6)] = new Vector2Int(1, 6),
            [new Vector2Int(1, 5)] = new Vector2Int(1, 4),
        };
        // Each run draws new numbers from the one seeded generator, so the twelve runs meet
        // several random steps, the same ones every time.
        for (int run = 0; run < 12; run++)
        {
            BoardState board = new BoardState();
            board.divers[0].gridPosition = new Vector2Int(0, 6);
            board.divers[0].isDead = true;
            board.divers[1].gridPosition = new Vector2Int(1, 4);
            board.divers[2].gridPosition = new Vector2Int(6, 0);
            board.enemy.active = true;
            board.enemy.gridPosition = new Vector2Int(1, 6);

            Vector2Int[] moves = board.MoveEnemy();
            // moves[0] is the cell after the random step and moves[1] the cell after the step
            // towards a diver; a random step missing from pathStep throws and fails the test.
            Assert.Equal(pathStep[moves[0]], moves[1]);
            Assert.Equal(moves[1], board.enemy.gridPosition);
            // Diver 1 dies only when the kraken ends on its cell.
            Assert.Equal(moves[1] == new Vector2Int(1, 4), board.divers[1].isDead);
            Assert.False(board.divers[2].isDead);
        }
    }

    [Fact]
    public void AilmentsSpoilCommands()
    {
        // slots 2 to 5 disabled: the slot's command is skipped
        for (int slot = 1; slot < 5; slot++)
        {
            BoardState board = new BoardState();
            // The AilmentType values from Slot2Disabled on are taken as consecutive, one for each
            // slot from 2 to 5.
            board.ailmentLevels[(int)AilmentType.Slot2Disabled + slot - 1] = 1;
            DiverCommandType[] commands = new DiverCommandType[slot + 1];
            for (int i = 0; i <= slot; i++) commands[i] = DiverCommandType.RotateRight;
            Run(board, commands);
            // slot + 1 right turns with one skipped leave slot turns; e.g. slot 4: four turns
            // bring back the start facing, 4 % 4 = 0.
            Assert.Equal((FacingDirection)(slot % 4), board.divers[0].facingDir);
        }

        // NoDuplicates: level 1 skips a command like the one before it, level 2 one like any before it
        DiverCommandType[] turns = { DiverCommandType.RotateRight, DiverCommandType.RotateRight, DiverCommandType.RotateLeft, DiverCommandType.RotateRight };
        BoardState level1 = new BoardState();
        level1.ailmentLevels[(int)AilmentType.NoDuplicates] = 1;
        // Level 1: R, then R skipped, L, R leaves one right turn net, so East.
        Run(level1, turns);
        Assert.Equal(FacingDirection.East, level1.divers[0].facingDir);
        BoardState level2 = new BoardState();
        level2.ailmentLevels[(int)AilmentType.NoDuplicates] = 2;
        // Level 2 also skips the last R, which matches an earlier one, leaving R then L: North.
        Run(level2, turns);
        Assert.Equal(FacingDirection.North, level2.divers[0].facingDir);

        // InvertTurning swaps left and right for the turn
        BoardState inverted = new BoardState();
        inverted.ailmentLevels[(int)AilmentType.InvertTurning] = 1;
        Run(inverted, DiverCommandType.RotateLeft);
        Assert.Equal(FacingDirection.East, inverted.divers[0].facingDir);
        // The inversion lasts one sequence: ExecuteAfterSequence sets it back to 0.
        inverted.ExecuteAfterSequence();
        Assert.Equal(0, inverted.ailmentLevels[(int)AilmentType.InvertTurning]);
    }

    [Fact]
    public void EndTurnEarlyEndsTheTurnAfterRotationsAtLevel1AndForwardsAtLevel2()
    {
        BoardState board = new BoardState();
        Send(board, DiverCommandType.Forwards, DiverCommandType.RotateLeft, DiverCommandType.RotateRight);
        board.ailmentLevels[(int)AilmentType.EndTurnEarly] = 1;
        // ExecuteCommand gives false where the command ends the turn; the same buffer runs once
        // for each level.
        Assert.Equal(new[] { true, false, false }, new[] { board.ExecuteCommand(0), board.ExecuteCommand(1), board.ExecuteCommand(2) });
        board.ailmentLevels[(int)AilmentType.EndTurnEarly] = 2;
        Assert.Equal(new[] { false, true, true }, new[] { board.ExecuteCommand(0), board.ExecuteCommand(1), board.ExecuteCommand(2) });
    }

    [Fact]
    public void FailedRollsRaiseOneAilmentAtATimeUpToLevel3()
    {
        // A fixed seed makes the rolls repeat from run to run.
        Random.InitState(3);
        BoardState board = new BoardState();
        Send(board, DiverCommandType.Forwards, DiverCommandType.Forwards, DiverCommandType.Forwards, DiverCommandType.Forwards, DiverCommandType.Forwards);
        // five commands at ReducedSuccess level 3: every roll fails
        board.ailmentLevels[(int)AilmentType.ReducedSuccess] = 3;
        // Each call raises at most one level; after 100 calls every ailment sits at 3.
        for (int roll = 0; roll < 100; roll++)
        {
            int before = board.ailmentLevels.Sum();
            board.ExecuteBeforeSequence();
            Assert.InRange(board.ailmentLevels.Sum() - before, 0, 1);
        }
        Assert.All(board.ailmentLevels, level => Assert.Equal(3, level));
    }

    [Fact]
    public void RollChanceCountsTheCommandsSent()
    {
        Random.InitState(3);
        BoardState board = new BoardState();
        // no command: no roll, even one sure to fail
        board.ailmentLevels[(int)AilmentType.ReducedSuccess] = 3;
        board.ExecuteBeforeSequence();
        Assert.Equal(3, board.ailmentLevels.Sum());
        // one command always succeeds
        board.ailmentLevels[(int)AilmentType.ReducedSuccess] = 0;
        Send(board, DiverCommandType.Forwards);
        for (int roll = 0; roll < 50; roll++) board.ExecuteBeforeSequence();
        Assert.Equal(0, board.ailmentLevels.Sum());
    }
}
