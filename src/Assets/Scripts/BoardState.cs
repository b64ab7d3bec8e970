/*
 * Holds the rules and state of a 7 by 7 maze game: wall flags per cell, three divers, one enemy, a
 * goal cell, a five-slot command buffer and ailment levels. A turn calls ExecuteBeforeSequence to
 * roll for a new ailment, then ExecuteCommand for each slot, then MoveEnemy once the enemy is
 * active, then ExecuteAfterSequence. Inner walls are stored on both sides of a boundary, so
 * movement and the breadth-first search see them in both directions. A diver that reaches the goal
 * is marked dead and moved off the board, so later checks only need to test isDead.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Values run clockwise from North, so adding 1 turns right and subtracting 1 turns left, modulo 4.
/// The same values index facingDirOffsets and canMoveInDirection.
/// </summary>
[System.Serializable]
public enum FacingDirection { North=0, East=1, South=2, West=3}
/// <summary>
/// None marks an empty slot: ExecuteBeforeSequence counts only slots that are not None, and a None
/// command changes nothing.
/// </summary>
[System.Serializable]
public enum DiverCommandType { None = 0, Forwards = 1, RotateLeft = 2, RotateRight = 3 }

/// <summary>
/// Each value indexes BoardState.ailmentLevels, whose levels run from 0 to 3. The four Slot
/// ailments disable buffer slots 1 to 4; slot 0 has no such ailment.
/// </summary>
public enum AilmentType
{
    ReducedSuccess = 0,
    NoDuplicates = 1,
    InvertTurning = 2,
    EndTurnEarly = 3,
    Slot2Disabled = 4,
    Slot3Disabled = 5,
    Slot4Disabled = 6,
    Slot5Disabled = 7
}

/// <summary>
/// One buffer slot. diverId indexes BoardState.divers and picks the diver that the type acts on.
/// </summary>
[System.Serializable]
public class DiverCommand
{
    public DiverCommandType type;
    public int diverId;
}

[System.Serializable]
public class DiverState
{
    /// <summary>
    /// Marks if this diver has gotten to the end. 
    /// </summary>
    public bool gotToTheEnd;
    /// <summary>
    /// Marks if this diver is dead, either because they died, or because they got to the end.
    /// </summary>
    public bool isDead;
    /// <summary>
    /// Cell coordinates: x is the column and y the row, with y growing northwards.
    /// </summary>
    public Vector2Int gridPosition;
    public FacingDirection facingDir;

}

public class EnemyState
{
    public Vector2Int gridPosition;
    /// <summary>
    /// The direction the Kraken is facing
    /// </summary>
    public FacingDirection facingDir;
    /// <summary>
    /// The diver that the kraken is following path towards. Perhaps not the closest
    /// </summary>
    public int lastTargettedDiverId;
    /// <summary>
    /// Stays false until SpawnEnemy sets it; the turn sequence moves the enemy only while it is
    /// true.
    /// </summary>
    public bool active;
}


/// <summary>
/// A maze cell. canMoveInDirection is indexed by FacingDirection, and false means a wall or the
/// board edge on that side. pathParent is scratch state for GetPathsToDivers.
/// </summary>
public class BoardCellState
{
    public Vector2Int position;
    public bool[] canMoveInDirection;
    public BoardCellState pathParent;

    public BoardCellState(Vector2Int loc)
    {
        position = loc;
        canMoveInDirection = new bool[]{true, true, true, true};
    }
}

public class BoardState
{

    /// <summary>
    /// Indexed as grid[y][x]: the cell at grid[i][j] has position (j, i), so index a Vector2Int as
    /// grid[pos.y][pos.x].
    /// </summary>
    public BoardCellState[][] grid;
    public Vector2Int[] enemySpawnLocations;
    public EnemyState enemy;
    public Vector2Int endLoc;
    public DiverState[] divers;
    public DiverCommand[] commandBuffer;
    /// <summary>
    /// One level per AilmentType. The array is sized from the enum, so adding a value grows it.
    /// Levels are raised only in ExecuteBeforeSequence, with a cap of 3.
    /// </summary>
    public int[] ailmentLevels;
    /// <summary>
    /// Set here and cleared by Repair, so only one repair is allowed per BoardState.
    /// </summary>
    public bool canRepair;

    /// <summary>
    /// Unit step for each FacingDirection in enum order: North is +y, East +x, South -y and West
    /// -x.
    /// </summary>
    private Vector2Int[] facingDirOffsets;

    public BoardState()
    {
        canRepair = true;
        facingDirOffsets = new Vector2Int[]{Vector2Int.up, Vector2Int.right, Vector2Int.down, Vector2Int.left};
        grid = new BoardCellState[7][];
        for(int i =0; i < grid.Length; i++)
        {
            grid[i] = new BoardCellState[7];
            for(int j=0; j<grid[i].Length; j++)
            {
                grid[i][j] = new BoardCellState(new Vector2Int(j,i));
            }
        }

        // Closes the board edges so that every neighbour lookup through canMoveInDirection stays
        // inside the 7 by 7 array. Row 0 is the southern edge because North is +y.
        for(int i = 0; i < grid.Length; i++)
        {
            for(int j = 0; j < grid[i].Length; j++)
            {
                if(j == 0) 
                    grid[i][j].canMoveInDirection[(int)FacingDirection.West] = false;
                if(j == grid[i].Length - 1)
                    grid[i][j].canMoveInDirection[(int)FacingDirection.East] = false;
                if(i == 0)
                    grid[i][j].canMoveInDirection[(int)FacingDirection.South] = false;
                if(i == grid.Length - 1)
                    grid[i][j].canMoveInDirection[(int)FacingDirection.North] = false;
            }
        }

        // Spawn cells in (x, y) order. SpawnEnemy picks one of them with equal chance.
        enemySpawnLocations = new Vector2Int[]{new Vector2Int(0,4), new Vector2Int(2,6)};

        enemy = new EnemyState();
        divers = new DiverState[3];
        for(int i = 0; i < divers.Length; i++) divers[i] = new DiverState();
        commandBuffer = new DiverCommand[5];
        for(int i=0; i < commandBuffer.Length; i++) commandBuffer[i] = new DiverCommand();
        // The eight AilmentType names give eight levels, all starting at 0.
        int ailmentCount = System.Enum.GetNames(typeof(AilmentType)).Length;
        ailmentLevels = new int[ailmentCount];


        // Walls are added after the edges are closed. SetupMap1 also places the divers and the
        // goal.
        SetupMap1();
    }

    /// <summary>
    /// Call this after each level to repair the submarine
    /// </summary>
    public void Repair()
    {
        // Only the first call on a board clears the ailments. Later calls return at once, since
        // nothing here sets canRepair back to true.
        if(!canRepair) return;
        canRepair = false;
        for(int i =0; i < ailmentLevels.Length; i++) ailmentLevels[i] = 0;
    }

    /// <summary>
    /// Blocks movement between (cellX, cellY) and the cell below it on both sides, so the wall
    /// holds in either direction. cellY must be at least 1.
    /// </summary>
    private void CreateSouthWall(int cellX, int cellY)
    {
        grid[cellY][cellX].canMoveInDirection[(int)FacingDirection.South] = false;
        grid[cellY-1][cellX].canMoveInDirection[(int)FacingDirection.North] = false;
    }
    /// <summary>
    /// Blocks movement between (cellX, cellY) and the cell to its right on both sides. cellX must
    /// be at most 5.
    /// </summary>
    private void CreateEastWall(int cellX, int cellY)
    {
        grid[cellY][cellX].canMoveInDirection[(int)FacingDirection.East] = false;
        grid[cellY][cellX + 1].canMoveInDirection[(int)FacingDirection.West] = false;
    }

    /// <summary>
    /// Builds the fixed maze with arguments in (x, y) order. It then places the divers near the
    /// bottom right and the goal at the top left corner (0, 6). Divers 0 and 1 keep the default
    /// facing, North.
    /// </summary>
    private void SetupMap1()
    {
        CreateSouthWall(0,6);
        CreateSouthWall(0,3);
        CreateEastWall(0, 1);
        CreateEastWall(1,6);
        CreateEastWall(1, 5);
        CreateSouthWall(1,4);
        CreateSouthWall(1,3);
        CreateSouthWall(1,1);
        CreateSouthWall(2,4);
        CreateEastWall(2,2);
        CreateSouthWall(2,1);
        CreateSouthWall(3,5);
        CreateSouthWall(3,2);
        CreateEastWall(3,0);
        CreateSouthWall(4,6);
        CreateEastWall(4,5);
        CreateEastWall(4,3);
        CreateEastWall(4,1);
        CreateSouthWall(5,6);
        CreateSouthWall(6,4);
        CreateSouthWall(6,3);

        divers[0].gridPosition = new Vector2Int(6,1);
        divers[1].gridPosition = new Vector2Int(5,1);
        divers[2].gridPosition = new Vector2Int(5,0);
        divers[2].facingDir = FacingDirection.West;

        endLoc = new Vector2Int(0,6);

    }

    /// <summary>
    /// Put the enemy on the board at one of the spawn locations
    /// </summary>
    public void SpawnEnemy()
    {
        // Random.Range with int arguments excludes the upper bound, so the index is 0 or 1 for the
        // two spawn cells.
        int enemyStartIndex = Random.Range(0, enemySpawnLocations.Length);
        enemy.active = true;
        enemy.gridPosition = enemySpawnLocations[enemyStartIndex];
        enemy.facingDir = FacingDirection.North;
        enemy.lastTargettedDiverId = -1;
    }


    /// <summary>
    /// During the turn, move the enemy on the board with a random step and then a step along the path to the closest diver.
    /// </summary>
    /// <returns>Affected board locations, [loc after random move] [loc after path move]</returns>
    public Vector2Int[] MoveEnemy()
    {
        Debug.Log("Move Enemy");
        Vector2Int[] affectedLocations = new Vector2Int[2];

        // Make random move

        affectedLocations[0] = enemy.gridPosition;
        affectedLocations[1] = enemy.gridPosition;

        // Picks a random direction from 0 to 3. If a wall or edge is on that side, the enemy stays
        // put for this step.
        int randMoveDir = Random.Range(0,4);
        if(grid[enemy.gridPosition.y][enemy.gridPosition.x].canMoveInDirection[randMoveDir])
        {
            affectedLocations[0] = enemy.gridPosition + facingDirOffsets[randMoveDir];
        }
        else
        {
            affectedLocations[0] = enemy.gridPosition;
        }

        enemy.gridPosition = affectedLocations[0];
        // Any diver on the cell the enemy lands on is killed here, before pathing, so it is no
        // longer a target.
        for(int i = 0; i < divers.Length; i++)
        {
            if(divers[i].gridPosition == affectedLocations[0])
            {
                Debug.Log(string.Format("Kill diver {0}", i));
                divers[i].isDead = true;
            }
        }


        // Do Pathing

        Vector2Int[][] paths = GetPathsToDivers(enemy.gridPosition);
        // Picks the shortest path that is not null. The strict less-than keeps the lower diver
        // index on ties: for lengths null, 4, 4, diver 1 is chosen.
        int minLength = 100000;
        int minIndex = -1;
        for(int i = 0; i < paths.Length; i++)
        {
            if(paths[i] == null) continue;
            if(paths[i].Length < minLength)
            {
                minLength = paths[i].Length;
                minIndex = i;
            }

        }
        // Only the first step of the chosen path is taken, so each call moves the enemy at most
        // one cell toward that diver.
        if(minIndex >= 0 && paths[minIndex].Length > 0)
            affectedLocations[1] = paths[minIndex][0];

        enemy.gridPosition = affectedLocations[1];
        // A second kill check, for the cell reached by pathing.
        for(int i = 0; i < divers.Length; i++)
        {
            if(divers[i].gridPosition == enemy.gridPosition)
            {
                Debug.Log(string.Format("Kill diver {0}", i));
                divers[i].isDead = true;
            }
        }

        Debug.LogFormat("Enemy moves = ({0},{1}), ({2},{3})", affectedLocations[0].x, affectedLocations[0].y, affectedLocations[1].x, affectedLocations[1].y);

        return affectedLocations;
    }

    /// <summary>
    /// Get the shortest path between a starting location and a diver's current location
    /// </summary>
    /// <param name="fromLoc">Start location to get path from</param>
    /// <returns>Lists of Locations to next location, or null if blocked or dead diver</returns>
    private Vector2Int[][] GetPathsToDivers(Vector2Int fromLoc)
    {
        // Clears the marks left by any earlier search. A pathParent that is not null means the
        // cell has been visited.
        for(int i =0; i < grid.Length; i++)
        {
            for(int j =0; j < grid[i].Length; j++)
            {
                grid[i][j].pathParent = null;
            }
        }

        BoardCellState cellState = grid[fromLoc.y][fromLoc.x];
        // The start cell is its own parent. This marks it as visited and also stops the walk back
        // along parents.
        cellState.pathParent = cellState;
        Vector2Int[][] paths = new Vector2Int[divers.Length][];
        Queue<BoardCellState> cellQueue = new Queue<BoardCellState>();
        cellQueue.Enqueue(cellState);

        // Breadth-first search: when a cell is dequeued, its parent chain is a shortest route in
        // steps from the start.
        while(cellQueue.Count > 0)
        {
            BoardCellState currState = cellQueue.Dequeue();
            // Check Divers
            
            for(int i =0; i < divers.Length; i++)
            {
                DiverState diverState = divers[i];
                // Dead divers, including those that reached the goal, are ignored, so their entry
                // in paths stays null. Divers the search cannot reach also stay null.
                if(diverState.gridPosition.x == currState.position.x && diverState.gridPosition.y == currState.position.y && diverState.isDead == false)
                {
                    // found a diver! traverse graph back to get pathLength
                    List<Vector2Int> path = new List<Vector2Int>();
                    BoardCellState s = currState;
                    // Walks back to the start collecting cells, then reverses them, so index 0 is
                    // the first step out of the start cell and the length equals the step count.
                    // For a start at (2,2) and a diver at (2,4), the chain gives (2,4),(2,3),
                    // reversed to (2,3),(2,4).
                    while(s.pathParent != s)
                    {
                        path.Add(s.position);
                        s = s.pathParent;
                    }
                    paths[i] = new Vector2Int[path.Count];
                    for(int pi = 0; pi < path.Count; pi++) paths[i][pi] = path[path.Count-pi-1];
                }
            }


            // traverse adjacent
            for(int i = 0; i < facingDirOffsets.Length; i++)
            {
                // Walls and board edges both read as false here, which keeps otherPos inside the
                // grid. Cells that already have a parent are skipped, so each cell is queued once.
                if(currState.canMoveInDirection[i])
                {
                    Vector2Int dir = facingDirOffsets[i];
                    Vector2Int otherPos = currState.position + dir;
                    BoardCellState otherState = grid[otherPos.y][otherPos.x];
                    if(otherState.pathParent != null)
                        continue;
                    else
                    {
                        otherState.pathParent = currState;
                        cellQueue.Enqueue(otherState);
                    }
                }
            }

        }

        
        return paths;
    }

    /// <summary>
    /// Execute a single command 
    /// </summary>
    /// <param name="cmdIndex">Index of the command in the buffer to execute</param>
    /// <returns>false if the EndTurnEarly ailment makes this the last command of the turn</returns>
    public bool ExecuteCommand(int cmdIndex)
    {
        // A disabled slot is skipped but still returns true, so the turn goes on to the next slot.
        if(cmdIndex == 1  && ailmentLevels[(int)AilmentType.Slot2Disabled] > 0) return true;
        if(cmdIndex == 2  && ailmentLevels[(int)AilmentType.Slot3Disabled] > 0) return true;
        if(cmdIndex == 3  && ailmentLevels[(int)AilmentType.Slot4Disabled] > 0) return true;
        if(cmdIndex == 4  && ailmentLevels[(int)AilmentType.Slot5Disabled] > 0) return true;

        // NoDuplicates compares command types only, not divers. At level 2 or more, a type already
        // used in any earlier slot is skipped; at level 1, only a repeat of the slot just before
        // is skipped. For Forwards, RotateLeft, Forwards: at level 1 all three run, at level 2
        // slot 2 is skipped.
        int dupLvl = ailmentLevels[(int)AilmentType.NoDuplicates];
        if(dupLvl >= 2)
        {
            bool foundDup = false;
            for(int i = 0; i < cmdIndex; i++)
            {
                if(commandBuffer[cmdIndex].type == commandBuffer[i].type)
                {
                    foundDup = true;
                    break;
                }
            }
            if(foundDup) 
            {
                Debug.Log(string.Format("Skip duplicate! @ {0}", cmdIndex));
                return true;
            }
        }
        else if(dupLvl == 1)
        {
            if(cmdIndex > 0 && commandBuffer[cmdIndex].type == commandBuffer[cmdIndex-1].type)
            {
                return true;
            }
        }
        // Do the commands
        ExecuteCommandForeals(commandBuffer[cmdIndex]);


        // EndTurnEarly is checked after the command runs and looks only at its type, even if a
        // dead diver made it do nothing. At level 2 or more the turn ends after a Forwards; at
        // level 1 it ends after either rotation. Slots skipped above never reach this check.
        int skipLvl = ailmentLevels[(int)AilmentType.EndTurnEarly];
        if(skipLvl >= 2)
        {
            if(commandBuffer[cmdIndex].type == DiverCommandType.Forwards)
            {
                return false;
            }
        }
        else if(skipLvl == 1)
        {
            if(commandBuffer[cmdIndex].type == DiverCommandType.RotateLeft 
            || commandBuffer[cmdIndex].type == DiverCommandType.RotateRight)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Applies one command to its diver. Of the ailments, only InvertTurning is checked here.
    /// Commands for dead divers do nothing.
    /// </summary>
    private void ExecuteCommandForeals(DiverCommand cmd)
    {
        DiverState state = divers[cmd.diverId];
        if(state.isDead) return;
        switch(cmd.type)
        {
            case DiverCommandType.Forwards:
                // A wall or board edge in the facing direction makes Forwards do nothing. There is
                // no check for other divers, so divers may share a cell.
                bool canMoveForward = grid[state.gridPosition.y][state.gridPosition.x].canMoveInDirection[(int)state.facingDir];
                if(!canMoveForward) return;
                Vector2Int moveOffset = facingDirOffsets[(int)state.facingDir];
                state.gridPosition += moveOffset;
                // Reaching the goal removes the diver: it counts as dead and is parked at
                // (-50,-50), which matches no cell, so the enemy and later commands ignore it.
                if(state.gridPosition.x == endLoc.x && state.gridPosition.y == endLoc.y)
                {
                    state.gotToTheEnd = true;
                    state.isDead = true;
                    state.gridPosition = new Vector2Int(-50,-50);
                }

                break;

            case DiverCommandType.RotateLeft:
                // A left turn steps backwards through the clockwise enum and wraps into 0 to 3:
                // North 0 becomes -1, then West 3. InvertTurning at any level reverses the step.
                int currDir = (int)state.facingDir;
                if(ailmentLevels[(int)AilmentType.InvertTurning] == 0)
                {
                    currDir--;
                }
                else
                {
                    currDir++;
               }
                if(currDir >= 4) currDir -= 4;
                if(currDir <0) currDir += 4;
                state.facingDir = (FacingDirection)currDir;
                break;

            case DiverCommandType.RotateRight:
                currDir = (int)state.facingDir;
                if(ailmentLevels[(int)AilmentType.InvertTurning] == 0)
                {
                    currDir++;
                }
                else
                {
                    currDir--;
                }
                if(currDir >= 4) currDir -= 4;
                if(currDir < 0) currDir += 4;
                state.facingDir = (FacingDirection)currDir;
                break;

            case DiverCommandType.None:
                break;
            default:
                Debug.Log("Unrecognized CommandType!");
                break;
        }
    }

    /// <summary>
    /// Do the preparation before the command sequence including:
    /// - Rolling for Ailments
    /// </summary>
    public void ExecuteBeforeSequence()
    {
        // Only slots that are not None count. With no such slot there is no roll and no ailment.
        int validCommands = 0;
        for(int i =0; i < commandBuffer.Length; i++)
        {
            if(commandBuffer[i].type != DiverCommandType.None) validCommands ++;
        }
        if(validCommands == 0) return;

        // lvl 0, lvl1, lvl2, lvl3
        float[] levelPenalties = new float[]{0.0f, 0.1f, 0.2f, 0.3f};

        // 1 command, 2 command, 3 command, 4 command, 5 command
        float[] perCommandProbability = new float[]{1.0f, 0.8f, 0.5f, 0.3f, 0.2f};
        // The chance of success falls with the number of commands and with the ReducedSuccess
        // level. With 3 commands at level 2, 0.5 - 0.2 = 0.3, so Random.value must be below 0.3.
        // With 5 commands at level 3 the threshold is -0.1, and the roll always fails.
        float cmdProbability = perCommandProbability[validCommands-1];
        float penalty = levelPenalties[ailmentLevels[(int)AilmentType.ReducedSuccess]];

        bool rolledSuccess = Random.value < (cmdProbability - penalty);
        if(!rolledSuccess)
        {
            Debug.Log("Failure, new ailment");
            // A failure raises one ailment picked uniformly from all eight. An ailment already at
            // level 3 stays there, so that failure adds nothing.
            int ailment = Random.Range(0, ailmentLevels.Length);
            if(ailmentLevels[ailment] < levelPenalties.Length - 1) ailmentLevels[ailment]++;
        }
    }
    /// <summary>
    /// Do cleanup after the command sequence, including:
    /// - removing ailments that only exist for one round
    /// </summary>
    public void ExecuteAfterSequence()
    {
        // InvertTurning lasts only one sequence. Every other ailment stays until Repair.
        ailmentLevels[(int)AilmentType.InvertTurning] = 0;
    }



}
