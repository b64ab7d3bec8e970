// Stand-in for the Unity scene: the game's scene built in code as the editor's scene holds it,
// and the frames that the Unity player runs after each input.
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

public class GameScene
{
    public readonly TurnController turnController;
    public readonly HudManager hud;
    public readonly Transform gameContainer;
    public readonly GameObject gameResultCanvas = new GameObject("GameResultCanvas");
    public readonly GameObject gameResultWin = new GameObject("GameResultWin");
    public readonly GameObject gameResultLose = new GameObject("GameResultLose");

    /// <summary>
    /// Builds the scene, sets its objects' fields as Unity's loading does, and wakes its behaviours.
    /// </summary>
    public GameScene()
    {
        GameObject game = new GameObject("TurnController");
        turnController = game.AddComponent<TurnController>();
        turnController.gridSize = 1;
        turnController.EnemySpawnDelay = 3;
        turnController.gameContainer = gameContainer = new GameObject("GameContainer").transform;
        turnController.diverPrefab = new GameObject("Diver");
        turnController.diverPrefab.AddComponent<SpriteRenderer>();
        turnController.verticalWallPrefab = new GameObject("VerticalWall");
        turnController.horizontalWallPrefab = new GameObject("HorizontalWall");
        turnController.enemyPrefab = new GameObject("Enemy");
        turnController.treasurePrefab = new GameObject("Treasure");
        turnController.diverTextures = new Sprite[] { new Sprite { name = "diver0" }, new Sprite { name = "diver1" }, new Sprite { name = "diver2" } };

        GameObject buttonPrefab = new GameObject("ActionButton");
        buttonPrefab.AddComponent<RectTransform>();
        ActionButton button = buttonPrefab.AddComponent<ActionButton>();
        SetField(button, "icon", buttonPrefab.AddComponent<Image>());
        foreach (string sprite in new string[] { "closed", "forward", "left", "right" })
        {
            SetField(button, sprite + "Sprite", new Sprite { name = sprite });
        }

        GameObject hudObject = new GameObject("HUD");
        hud = hudObject.AddComponent<HudManager>();
        hud.turnController = turnController;
        RectTransform container = new GameObject("ActionButtonContainer").AddComponent<RectTransform>();
        container.sizeDelta = new Vector2(400, 200);
        SetField(hud, "actionButtonContainer", container);
        SetField(hud, "actionButtonPrefab", buttonPrefab);
        SetField(hud, "gameResultCanvas", gameResultCanvas);
        SetField(hud, "gameResultWin", gameResultWin);
        SetField(hud, "gameResultLose", gameResultLose);
        gameResultCanvas.SetActive(false);

        FrameLoop.Load(game, hudObject);
    }

    private static void SetField(object target, string name, object value)
    {
        target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
    }

    /// <summary>
    /// Runs frames until a whole frame has passed with no coroutine running: one frame at least.
    /// </summary>
    public void RunFrames()
    {
        bool busy;
        do
        {
            busy = FrameLoop.CoroutineRunning;
            FrameLoop.RunFrame();
        }
        while (busy || FrameLoop.CoroutineRunning);
    }
}
