/*
 * Owns the BoardState, creates its sprites, and runs each turn as a coroutine. A turn rolls for
 * ailments, runs the five command slots with a chance per slot, moves the enemy if it is active,
 * clears the one-round ailments and counts down to the enemy spawn. gridToWorld turns board
 * coordinates into local positions under gameContainer. Every frame, Update matches visibility to
 * the board and reports a win or loss through HudManager once no diver is alive. It also has debug
 * keys that fill the buffer or move the enemy directly.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TurnController : MonoBehaviour
{
    public float gridSize;
    public GameObject diverPrefab;
    public GameObject verticalWallPrefab;
    public GameObject horizontalWallPrefab;
    public GameObject enemyPrefab;
    public GameObject treasurePrefab;
    public Sprite[] diverTextures;
    public Transform gameContainer;
    /// <summary>
    /// Turns until the enemy appears. EndTurn spawns it only when the count reaches exactly 0: a
    /// value of 3 spawns it at the end of the third turn, and a start value of 0 or less never
    /// spawns it.
    /// </summary>
    public int EnemySpawnDelay;
    public float DiverMoveSpeed;

    public BoardState board;
    private GameObject[] diverObjects;
    private GameObject enemyObject;

    void Start()
    {
        board = new BoardState();
        diverObjects = new GameObject[3];
        CreateBoardObjects();
    }

    private Vector3 slide(Vector3 from, Vector3 to, float maxDistance)
    {
        Vector3 diff = to - from;
        if(diff.magnitude < maxDistance)
        {
            return to;
        }
        diff.Normalize();
        return from + diff * maxDistance;

    }

    public IEnumerator RunCommandSequence()
    {
        board.ExecuteBeforeSequence();
        for(int i =0; i<board.commandBuffer.Length; i++)
        {
            // A second roll for each slot, separate from ExecuteBeforeSequence: slot 0 has a
            // threshold of 1.0 and slot 4 one of 0.2. A slot lost here never reaches
            // ExecuteCommand, so it cannot end the turn early.
            float[] successProbs = new float[]{1.0f, 0.8f, 0.5f, 0.3f, 0.2f};
            bool success = Random.value < successProbs[i];
            if(!success) continue;
            bool turnGoesOn = board.ExecuteCommand(i);

            // playersComplete is set to true on the first pass, so this loop snaps every diver
            // sprite to its board cell and facing once. It then waits one frame for each executed
            // command.
            bool playersComplete = false;
            while(!playersComplete)
            {
                playersComplete = true;
                for(int j = 0; j < board.divers.Length; j++)
                {
                    
                    Quaternion[] dirs = new Quaternion[4];
                    // Sprites face +x at zero rotation, so East is 0 degrees and North is 90
                    // degrees about the z axis.
                    dirs[(int)FacingDirection.North] = Quaternion.AngleAxis(90, Vector3.forward);
                    dirs[(int)FacingDirection.East] = Quaternion.AngleAxis(0, Vector3.forward);
                    dirs[(int)FacingDirection.South] = Quaternion.AngleAxis(270, Vector3.forward);
                    dirs[(int)FacingDirection.West] = Quaternion.AngleAxis(180, Vector3.forward);
                    Quaternion targetRot = dirs[(int)board.divers[j].facingDir];
                    Vector3 targetLoc = gridToWorld(board.divers[j].gridPosition);
                    diverObjects[j].transform.localPosition = targetLoc;
                    diverObjects[j].transform.localRotation = targetRot;
                }
                yield return null;
            }

            // When EndTurnEarly stops the slots, the enemy move and the cleanup below still run.
            if(!turnGoesOn) break;
        }

        if(board.enemy.active)
        {
            Vector2Int[] enemyLocs = board.MoveEnemy();

            // Both locations are set in the same frame with no yield between them, so only the
            // final cell after pathing is shown.
            for(int i = 0; i < enemyLocs.Length; i++)
            {
                Vector3 targetLocation = gridToWorld(enemyLocs[i]);
                enemyObject.transform.localPosition = targetLocation;
            }

        }

        board.ExecuteAfterSequence();

        EndTurn();

    }




    /// <summary>
    /// Q, W and E each put one command in slot 0, keeping that slot's existing diverId, and run a
    /// sequence. X spawns the enemy and moves it seven times without updating its sprite. V kills
    /// diver 0.
    /// </summary>
    void Update()
    {
        if(Input.GetKeyDown(KeyCode.Q))
        {
            board.commandBuffer[0].type = DiverCommandType.Forwards;
            board.commandBuffer[1].type = DiverCommandType.None;
            board.commandBuffer[2].type = DiverCommandType.None;
            board.commandBuffer[3].type = DiverCommandType.None;
            board.commandBuffer[4].type = DiverCommandType.None;

            StartCoroutine(RunCommandSequence());
        }
        if(Input.GetKeyDown(KeyCode.W))
        {
            board.commandBuffer[0].type = DiverCommandType.RotateLeft;
            board.commandBuffer[1].type = DiverCommandType.None;
            board.commandBuffer[2].type = DiverCommandType.None;
            board.commandBuffer[3].type = DiverCommandType.None;
            board.commandBuffer[4].type = DiverCommandType.None;

            StartCoroutine(RunCommandSequence());
        }
        if(Input.GetKeyDown(KeyCode.E))
        {
            board.commandBuffer[0].type = DiverCommandType.RotateRight;
            board.commandBuffer[1].type = DiverCommandType.None;
            board.commandBuffer[2].type = DiverCommandType.None;
            board.commandBuffer[3].type = DiverCommandType.None;
            board.commandBuffer[4].type = DiverCommandType.None;

            StartCoroutine(RunCommandSequence());
        }
        if(Input.GetKeyDown(KeyCode.X))
        {
            board.SpawnEnemy();
            board.MoveEnemy();
            board.MoveEnemy();
            board.MoveEnemy();
            board.MoveEnemy();
            board.MoveEnemy();
            board.MoveEnemy();
            board.MoveEnemy();
        }
   
        if(Input.GetKeyDown(KeyCode.V))
        {
            board.divers[0].isDead = true;
        }

        // These checks run every frame, so changes made to the board by any code show up here.
        enemyObject.SetActive(board.enemy.active);

        int activeDivers = 0;
        int winningDivers = 0;
        for(int i =0; i < board.divers.Length; i++)
        {
            if(board.divers[i].isDead)
            {
                diverObjects[i].SetActive(false);
            }
            if(!board.divers[i].isDead) 
                activeDivers ++;
            if(board.divers[i].gotToTheEnd) 
                winningDivers ++;
        }

        // Once no diver is alive, the result is decided: a win if at least one diver reached the
        // goal, otherwise a loss. From then on this call repeats every frame.
        if(activeDivers == 0)
        {
            if(winningDivers > 0)
            {
                HudManager.Instance.DoResult(true);
            }
            else
            {
                HudManager.Instance.DoResult(false);
            }
        }
    }

    public void EndTurn()
    {
        EnemySpawnDelay--;
        if(EnemySpawnDelay == 0)
        {
            board.SpawnEnemy();
            enemyObject.transform.localPosition = gridToWorld(board.enemy.gridPosition);
        }


    }

    /// <summary>
    /// Maps a cell to its centre: (x + 0.5, y + 0.5) times gridSize, shifted by (-5, -6.5). With
    /// gridSize 1, cell (0,0) gives (-4.5, -6, 0). Taking a Vector2 lets the wall code pass
    /// positions half a cell from a centre.
    /// </summary>
    private Vector3 gridToWorld(Vector2 gridSpace)
    {
        Vector2 scaledLoc = new Vector2(gridSpace.x + 0.5f, gridSpace.y + 0.5f) * gridSize;
        Vector3 result = new Vector3(scaledLoc.x, scaledLoc.y, 0);
        Vector3 offset = new Vector3(-5f, -6.5f, 0);
        result = result + offset;
        return result;
    }

    private void CreateBoardObjects()
    {
        // The enemy object exists from the start but stays hidden until SpawnEnemy sets active.
        enemyObject = Instantiate(enemyPrefab);
        enemyObject.transform.SetParent(gameContainer, false);
        enemyObject.SetActive(board.enemy.active);
        Vector3 treasureLoc = gridToWorld(board.endLoc);
        // Objects are created with a position and then parented with worldPositionStays false.
        // That position therefore becomes the local position under gameContainer, matching the
        // later localPosition updates.
        GameObject treasureObj = Instantiate(treasurePrefab, treasureLoc, Quaternion.identity);
        treasureObj.transform.SetParent(gameContainer, false);

        for(int i = 0; i < board.divers.Length; i++)
        {
            Quaternion[] dirs = new Quaternion[4];
            dirs[(int)FacingDirection.North] = Quaternion.AngleAxis(90, Vector3.forward);
            dirs[(int)FacingDirection.East] = Quaternion.AngleAxis(0, Vector3.forward);
            dirs[(int)FacingDirection.South] = Quaternion.AngleAxis(270, Vector3.forward);
            dirs[(int)FacingDirection.West] = Quaternion.AngleAxis(180, Vector3.forward);
            Vector3 diverLoc = gridToWorld(board.divers[i].gridPosition);
            Quaternion direction = dirs[(int)board.divers[i].facingDir];
            GameObject playerObject = Instantiate(diverPrefab, diverLoc, direction);
            playerObject.transform.SetParent(gameContainer, false);
            SpriteRenderer spriteRenderer = playerObject.GetComponent<SpriteRenderer>();
            // diverTextures needs a sprite for each of the three divers.
            spriteRenderer.sprite = diverTextures[i];
            diverObjects[i] = playerObject;
        }


        Vector2[] cellOffsets = new Vector2[]{new Vector2(0.0f, 0.5f), new Vector2(0.5f, 0.0f), new Vector2(0.0f, -0.5f), new Vector2(-0.5f, 0.0f)};

        // Each cell draws its East and South walls, and its North or West wall only on the top row
        // or the left column. A wall stored on both neighbouring cells is therefore drawn once,
        // and the board edges are drawn as walls too.
        for(int gy = 0; gy < board.grid.Length; gy++)
        {
            for(int gx = 0; gx < board.grid[gy].Length; gx++)
            {
                Vector2 cellLoc = new Vector2(gx, gy);
                if(gy == board.grid.Length - 1 && !board.grid[gy][gx].canMoveInDirection[(int)FacingDirection.North]) 
                {
                    Vector3 gridLoc = gridToWorld(cellLoc + cellOffsets[(int)FacingDirection.North]);
                    GameObject obj = Instantiate(horizontalWallPrefab, gridLoc, Quaternion.identity);
                    obj.transform.SetParent(gameContainer, false);
                }
                if(gx == 0 && !board.grid[gy][gx].canMoveInDirection[(int)FacingDirection.West])
                {
                    Vector3 gridLoc = gridToWorld(cellLoc + cellOffsets[(int)FacingDirection.West]);
                    GameObject obj = Instantiate(verticalWallPrefab, gridLoc, Quaternion.identity);
                    obj.transform.SetParent(gameContainer, false);
                }
                if(!board.grid[gy][gx].canMoveInDirection[(int)FacingDirection.East])
                {
                    Vector3 gridLoc = gridToWorld(cellLoc + cellOffsets[(int)FacingDirection.East]);
                    GameObject obj = Instantiate(verticalWallPrefab, gridLoc, Quaternion.identity);
                    obj.transform.SetParent(gameContainer, false);
                }
                if(!board.grid[gy][gx].canMoveInDirection[(int)FacingDirection.South])
                {
                    Vector3 gridLoc = gridToWorld(cellLoc + cellOffsets[(int)FacingDirection.South]);
                    GameObject obj = Instantiate(horizontalWallPrefab, gridLoc, Quaternion.identity);
                    obj.transform.SetParent(gameContainer, false);
                }
            }
        }



    }
}
