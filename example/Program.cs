/*
 * Runs the character recognition scripts from the console. One GameObject receives
 * CharacterRecognitionSystem and then TrayManager, and a Windows Forms window sized to the primary
 * screen serves as the player window. An optional first argument names an image file that becomes
 * the recognizer's source texture. A background thread queues standard input lines and adds quit
 * when input ends, so closing input stops the program. Main pumps window messages, passes queued
 * lines to Run and calls Player.Frame about every 33 ms until it returns false; Run splits a line
 * into words and dispatches, with Find locating named controls and Show printing the canvas tree.
 */
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The host's part of a player: the player window, one GameObject holding both scripts as a
/// scene would, and frames. Commands come one a line from standard input, each acted on in the
/// next frame with the player window activated first.
/// </summary>
public static class Program
{
    private static GameObject scripts;

    public static void Main(string[] args)
    {
        System.Windows.Forms.Form window = new System.Windows.Forms.Form { Text = "Player", Bounds = System.Windows.Forms.Screen.PrimaryScreen.Bounds };
        window.Show();
        scripts = new GameObject("Character Recognition");
        CharacterRecognitionSystem recognizer = scripts.AddComponent<CharacterRecognitionSystem>();
        scripts.AddComponent<TrayManager>();
        if (args.Length > 0)
        {
            // LoadImage replaces this 1 by 1 size with the image's own width and height.
            recognizer.sourceTexture = new Texture2D(1, 1);
            recognizer.sourceTexture.LoadImage(File.ReadAllBytes(args[0]));
        }
        
        BlockingCollection<string> commands = new BlockingCollection<string>();
        new Thread(() =>
        {
            for (string line; (line = Console.ReadLine()) != null; ) commands.Add(line);
            commands.Add("quit");
        }) { IsBackground = true }.Start();
        
        // A line taken in one turn is only stored while the window is activated and a frame runs.
        // Run gets it on the next turn, after DoEvents has handled the activation, so each command
        // takes two turns.
        string pending = null;
        do
        {
            System.Windows.Forms.Application.DoEvents();
            if (pending != null)
            {
                Run(pending);
                pending = null;
            }
            else if (commands.TryTake(out pending))
            {
                window.Activate();
            }
            Thread.Sleep(33);
        }
        while (Player.Frame());
    }
    
    private static void Run(string line)
    {
        // A word in double quotes may hold spaces.
        string[] words = Regex.Matches(line, "\"([^\"]*)\"|\\S+").Cast<Match>()
            .Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Value).ToArray();
        if (words.Length == 0) return;
        string name = words.Length > 1 ? words[1] : "";
        switch (words[0])
        {
            case "click":
                Button button = Find<Button>(name);
                if (button != null) Player.Click(button);
                break;
            case "type":
                InputField field = Find<InputField>(name);
                // Words from the third on are joined by single spaces: type Field hello   world
                // sets hello world, while a quoted word keeps its inner spaces.
                if (field != null) field.text = string.Join(" ", words.Skip(2));
                break;
            case "mouse":
                float x, y;
                // Exactly two numbers are needed, read with a dot as decimal mark whatever the
                // machine's culture; mouse 640 360 is the centre of the stub's 1280 by 720 screen.
                if (words.Length == 3 && float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out x) &&
                    float.TryParse(words[2], NumberStyles.Float, CultureInfo.InvariantCulture, out y))
                {
                    // The press lasts one frame: the Player.Frame ending this turn clears it after
                    // its Update calls.
                    Player.MouseDown(new Vector3(x, y, 0));
                }
                else
                {
                    Console.WriteLine("mouse needs X Y");
                }
                break;
            case "key":
                KeyCode key;
                if (Enum.TryParse(name, out key)) Player.KeyDown(key);
                else Console.WriteLine("unknown key: " + name);
                break;
            case "send":
                scripts.SendMessage(name);
                break;
            case "show":
                Show(GameObject.Find("OCR Canvas").transform, "");
                break;
            case "quit":
                // Quit only sets a flag; the Player.Frame ending this turn sends OnApplicationQuit
                // and returns false, which ends Main.
                UnityEngine.Application.Quit();
                break;
            default:
                Console.WriteLine("unknown command: " + words[0]);
                break;
        }
    }
    
    /// <summary>
    /// Gives the T on the first active GameObject with exactly this name, or null after printing a
    /// message, whether the object is missing or lacks a T.
    /// </summary>
    private static T Find<T>(string name) where T : Component
    {
        GameObject found = GameObject.Find(name);
        T component = found != null ? found.GetComponent<T>() : null;
        if (component == null) Console.WriteLine("no " + typeof(T).Name + " named " + name);
        return component;
    }
    
    // One active GameObject a line: its screen rectangle and its text, input text or texture size.
    private static void Show(Transform node, string indent)
    {
        GameObject shown = node.gameObject;
        // An inactive object hides its whole subtree; since parents are checked first, activeSelf
        // here works as activeInHierarchy.
        if (!shown.activeSelf) return;
        RectTransform rect = node as RectTransform;
        Text text = shown.GetComponent<Text>();
        InputField field = shown.GetComponent<InputField>();
        RawImage image = shown.GetComponent<RawImage>();
        string line = indent + shown.name;
        if (rect != null)
        {
            Rect r = rect.screenRect;
            // At most one decimal place is printed: a child that fills the 1280 by 720 canvas
            // prints [0, 0, 1280 x 720], with x and y counted from the bottom left.
            line += string.Format(CultureInfo.InvariantCulture, " [{0:0.#}, {1:0.#}, {2:0.#} x {3:0.#}]", r.x, r.y, r.width, r.height);
        }
        if (text != null) line += " \"" + text.text + "\"";
        if (field != null) line += " input \"" + field.text + "\"";
        if (image != null && image.texture != null) line += " texture " + image.texture.width + " x " + image.texture.height;
        Console.WriteLine(line);
        foreach (Transform child in node) Show(child, indent + "  ");
    }
}
