/*
 * One cell of the command grid: clicking cycles its command through None, Forwards, RotateLeft,
 * RotateRight and back to None, and the icon shows the matching sprite. Init stores its row and
 * column. Setting any command other than None clears the other buttons in the same column, which
 * it reaches through HudManager.Instance.
 */
using UnityEngine;
using UnityEngine.UI;

public class ActionButton : MonoBehaviour
{

    [SerializeField] private Image icon;
    [SerializeField] private Sprite closedSprite;
    [SerializeField] private Sprite forwardSprite;
    [SerializeField] private Sprite leftSprite;
    [SerializeField] private Sprite rightSprite;

    private DiverCommandType state;
    private int row;
    private int col;
    
    public DiverCommandType State{
        get => state;
        set{
            state = value;
            // The three rows are looked up by this button's column, so at most one button per
            // column holds a command. Resetting the others to None does not recurse, because None
            // skips this loop.
            if(state != DiverCommandType.None){
                for(int i=0; i < 3; i++){
                    ActionButton btn = HudManager.Instance.GetActionButton(i,col);
                    if(btn != this)
                        btn.State = DiverCommandType.None;
                }
            }
            UpdateImage();
        }
    }

    void Awake(){
        state = DiverCommandType.None;
        UpdateImage();
    }

    public void Init(int i, int j){
        row = i;
        col = j;
    }

    private void UpdateImage(){
        switch(state){
            case DiverCommandType.None: icon.sprite = closedSprite; break;
            case DiverCommandType.Forwards: icon.sprite = forwardSprite; break;
            case DiverCommandType.RotateLeft: icon.sprite = leftSprite; break;
            case DiverCommandType.RotateRight: icon.sprite = rightSprite; break;
        }
    }

    public void Click(){
        switch(state){
            case DiverCommandType.None: State = DiverCommandType.Forwards; break;
            case DiverCommandType.Forwards: State = DiverCommandType.RotateLeft; break;
            case DiverCommandType.RotateLeft: State = DiverCommandType.RotateRight; break;
            case DiverCommandType.RotateRight: State = DiverCommandType.None; break;

        }
        UpdateImage();
    }
    
}
