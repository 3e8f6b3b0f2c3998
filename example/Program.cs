using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using UnityEngine;

/// <summary>
/// The host: loads the scene and runs the frame loop at the game's pace (50 frames a second), taking the user's
/// input from standard input one line at a time (README.md lists the lines), and printing a status line after each.
/// At the end of input the application quits.
/// </summary>
public static class Program
{
    const float FrameTime = 0.02f;
    static readonly Stopwatch clock = Stopwatch.StartNew();
    static double gameTime;

    public static void Main()
    {
        Scene.Build();
        Run(FrameTime);
        Console.WriteLine(Scene.Status());
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || words[0].StartsWith("#")) continue;
            try
            {
                Do(words);
            }
            catch (Exception e)
            {
                Console.WriteLine("cannot do '" + line + "': " + e.Message);
            }
            Run(FrameTime);
            Console.WriteLine(Scene.Status());
        }
        Engine.SendToAll("OnApplicationQuit");
    }

    static float Seconds(string word)
    {
        return float.Parse(word, CultureInfo.InvariantCulture);
    }

    static void Do(string[] words)
    {
        switch (words[0])
        {
            case "wait":
                Run(Seconds(words[1]));
                break;
            case "hold":
                foreach (string key in words.Skip(1).Take(words.Length - 2))
                    Input.held.Add((KeyCode)Enum.Parse(typeof(KeyCode), key, true));
                Run(Seconds(words[words.Length - 1]));
                Input.held.Clear();
                break;
            case "drag":
                Drag(Seconds(words[1]));
                break;
            case "pause":
                Engine.SendToAll("OnApplicationPause", true);
                Engine.SendToAll("OnApplicationPause", false);
                break;
            default:
                Click(words[0]);
                break;
        }
    }

    /// <summary>
    /// A button calls a public method without arguments of a script in the scene.
    /// </summary>
    static void Click(string target)
    {
        string[] parts = target.Split('.');
        Type type = typeof(MenuManager).Assembly.GetTypes().First(t => t.Name == parts[0]);
        UnityEngine.Object script = UnityEngine.Object.FindObjectOfType(type);
        if (script == null) throw new Exception("no " + parts[0] + " in the scene");
        type.GetMethod(parts[1], Type.EmptyTypes).Invoke(script, null);
    }

    /// <summary>
    /// The mouse is pressed, moved DX pixels over ten frames and let go; a scroll view moves the character screen's
    /// entries with it.
    /// </summary>
    static void Drag(float dx)
    {
        Input.mouseHeld = true;
        Run(FrameTime);
        CharacterSelectionScreen select = UnityEngine.Object.FindObjectOfType<CharacterSelectionScreen>();
        for (int i = 0; i < 10; i++)
        {
            Input.mousePosition = Input.mousePosition + new Vector3(dx / 10, 0, 0);
            if (MenuManager.Instance.CurrentMenu == MenuManager.Menu.CharacterSelection)
                select.CharactersRoot.position = select.CharactersRoot.position + new Vector3(dx / 10, 0, 0);
            Run(FrameTime);
        }
        Input.mouseHeld = false;
    }

    // Frames at the game's pace: each waits for its time to come.
    static void Run(float seconds)
    {
        gameTime = Math.Max(gameTime, clock.ElapsedMilliseconds / 1000.0);
        for (float t = 0; t < seconds - 1e-4f; t += FrameTime)
        {
            gameTime += FrameTime;
            int ahead = (int)(gameTime * 1000 - clock.ElapsedMilliseconds);
            if (ahead > 0) Thread.Sleep(ahead);
            Engine.Frame(FrameTime);
        }
    }
}
