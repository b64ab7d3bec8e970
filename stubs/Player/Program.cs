// Stand-in for the Unity player: loads the game's scene, runs its frames after each typed command
// and prints the screen.
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
    public static void Main(string[] args)
    {
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        if (args.Length == 2 && args[0] == "--seed") UnityEngine.Random.InitState(int.Parse(args[1]));
        GameScene scene = new GameScene();
        scene.RunFrames();
        for (int i = 0; i < scene.gameContainer.childCount; i++)
        {
            GameObject obj = scene.gameContainer.GetChild(i).gameObject;
            Console.WriteLine(Describe(obj.name, obj));
        }
        PrintScreen(scene);

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 3 && words[0] == "click" && int.TryParse(words[1], out int row) && int.TryParse(words[2], out int col)
                && row >= 0 && row < 3 && col >= 0 && col < 5)
                scene.hud.GetActionButton(row, col).Click();
            else if (words.Length == 1 && words[0] == "transmit")
                scene.hud.Transmit();
            else if (words.Length == 1 && words[0] == "repair")
                scene.hud.Repair();
            else if (words.Length == 2 && words[0] == "key" && Enum.TryParse(words[1], true, out KeyCode key) && Enum.IsDefined(key))
                Input.PressKey(key);
            else
            {
                Console.WriteLine($"Can't read \"{line}\": type click ROW COL, transmit, repair or key Q|W|E|X|V");
                continue;
            }
            // Frames run only after a command is read and stop once no coroutine is running,
            // whereas the Unity player keeps running frames without waiting for input.
            scene.RunFrames();
            PrintScreen(scene);
        }
    }

    private static string Describe(string label, GameObject obj)
    {
        Transform t = obj.transform;
        double angle = Math.Round(2 * Math.Atan2(t.localRotation.z, t.localRotation.w) * 180 / Math.PI);
        return $"{label,-22} {(obj.activeSelf ? "shown " : "hidden")} at ({t.localPosition.x:0.0}, {t.localPosition.y:0.0}) facing {(angle + 360) % 360}";
    }

    private static void PrintScreen(GameScene scene)
    {
        Console.WriteLine("== screen: action buttons (row = diver, column = slot)");
        for (int i = 0; i < 3; i++)
        {
            string rowText = "  diver " + i + ":";
            for (int j = 0; j < 5; j++) rowText += " " + scene.hud.GetActionButton(i, j).GetComponent<Image>().sprite.name.PadRight(7);
            Console.WriteLine(rowText.TrimEnd());
        }
        int diver = 0;
        for (int i = 0; i < scene.gameContainer.childCount; i++)
        {
            GameObject obj = scene.gameContainer.GetChild(i).gameObject;
            if (obj.name == "Diver(Clone)") Console.WriteLine("  " + Describe("diver " + diver++, obj));
            if (obj.name == "Enemy(Clone)") Console.WriteLine("  " + Describe("kraken", obj));
        }
        string result = !scene.gameResultCanvas.activeSelf ? "hidden" : scene.gameResultWin.activeSelf ? "win" : "lose";
        Console.WriteLine("  result screen: " + result);
    }
}
