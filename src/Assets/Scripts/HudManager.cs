/*
 * Builds the 3 by 5 grid of ActionButtons, with one row per diver and one column per command slot.
 * Transmit turns the grid into the board's command buffer and then starts
 * TurnController.RunCommandSequence. The class also passes Repair on to the board and shows the
 * win or lose panel. Instance is set in Awake, and each ActionButton uses it to reach the other
 * buttons in its column.
 */
using UnityEngine;
using UnityEngine.UI;

public class HudManager : MonoBehaviour
{

    public TurnController turnController;
    [SerializeField] private RectTransform actionButtonContainer;
    [SerializeField] private GameObject actionButtonPrefab;

    [SerializeField] private GameObject gameResultCanvas;
    [SerializeField] private GameObject gameResultWin;
    [SerializeField] private GameObject gameResultLose;

    private ActionButton[,] actionButtons;
    private static HudManager _instance = null;
    public static HudManager Instance => _instance;

    void Awake()
    {
        _instance = this;
        SetupActionsButtons();
    }

    private void SetupActionsButtons()
    {
        int rows = 3;
        int cols = 5;
        Vector2 containerSize = actionButtonContainer.sizeDelta;


        actionButtons = new ActionButton[rows, cols];
        for(int i = 0; i < rows; i++)
        {
            for(int j = 0; j < cols; j++)
            {
                GameObject btnObj = Instantiate(actionButtonPrefab);
                RectTransform btnRect = btnObj.transform as RectTransform;
                btnRect.SetParent(actionButtonContainer, false);
                // Buttons are spread from the container's top left corner over its full size. With
                // a 400 by 200 container, the columns sit at x 0, 100, 200, 300 and 400, and the
                // rows at y 0, -100 and -200.
                btnRect.anchoredPosition = new Vector2(containerSize.x * j / (cols-1),
                -containerSize.y * i / (rows-1));
                ActionButton btn = btnObj.GetComponent<ActionButton>();
                btn.Init(i,j);
                actionButtons[i,j] = btn;
            }
        }
    }

    public ActionButton GetActionButton(int i, int j)
    {
        return actionButtons[i,j];
    }

    public void Transmit()
    {
        // Clears all five slots first, so a column with no chosen command leaves its slot as None
        // for diver 0.
        for(int i =0; i <turnController.board.commandBuffer.Length; i++)
        {
            turnController.board.commandBuffer[i].type = DiverCommandType.None;
            turnController.board.commandBuffer[i].diverId = 0;
        }

        string s = string.Empty;
        for(int i =0; i < actionButtons.GetLength(0); i++)
        {
            s += '\n';
            for(int j = 0; j < actionButtons.GetLength(1); j++)
            {
                ActionButton btn = actionButtons[i,j];
                DiverCommandType commandType = btn.State;
                if(commandType == DiverCommandType.None) continue;
                // Column j is the slot and row i is the diver. ActionButton keeps at most one
                // command per column, so no slot is written twice.
                turnController.board.commandBuffer[j].type = commandType;
                turnController.board.commandBuffer[j].diverId = i;
                switch(commandType)
                {
                    case DiverCommandType.None: s += "o ";
                    break;
                    case DiverCommandType.Forwards: s += "^ ";
                    break;
                    case DiverCommandType.RotateLeft: s += "< ";
                    break;
                    case DiverCommandType.RotateRight: s += "> ";
                    break;
                }
            
            }
        }

        Debug.Log("Transmit()!" + s);

        
        StartCoroutine(turnController.RunCommandSequence());
    }

    public void Repair()
    {
        Debug.Log("Repair()!");
        turnController.board.Repair();
    }

    public void DoResult(bool win)
    {
        gameResultCanvas.SetActive(true);
        gameResultWin.SetActive(win);
        gameResultLose.SetActive(!win);
    }



}
