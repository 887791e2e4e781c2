using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// The start: plays Unity's part. Loads "menu" or the level named on the command line, then reads
/// one command a line, steps the frames and prints what changes on screen.
/// </summary>
public static class Program
{
    public static TextWriter Output = Console.Out;
    static int logsShown;
    static int loadsShown;
    static string gui = string.Empty;

    public static void Main(string[] args)
    {
        Start(args.Length > 0 ? args[0] : "menu");
        string line;
        while (!Engine.Quit && (line = Console.ReadLine()) != null)
        {
            Do(line);
        }
    }

    public static void Start(string level)
    {
        Engine.Reset();
        logsShown = 0;
        loadsShown = 0;
        gui = string.Empty;
        Levels.Register();
        Engine.LoadLevel(level);
        ShowLoad();
        Frames(1);
    }

    /// <summary>One input command: the input is set, then the frames run.</summary>
    public static void Do(string line)
    {
        string[] word = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        switch (word.Length == 0 ? string.Empty : word[0])
        {
            case "mouse":
                Engine.MouseTo(float.Parse(word[1]), float.Parse(word[2]));
                Frames(1);
                break;
            case "at":
                string name = line.Substring(3).Trim();
                GameObject target = Object.FindObjectsOfType<GameObject>().FirstOrDefault(g => g.name == name);
                if (target == null)
                {
                    Output.WriteLine("nothing is named " + name);
                    break;
                }
                Vector3 p = ScreenPoint(target);
                Engine.MouseTo(p.x, p.y);
                Frames(1);
                break;
            case "down":
            case "up":
                Engine.MouseButton(word[0] == "down");
                Frames(1);
                break;
            case "click":
                Do("down");
                Do("up");
                break;
            case "key":
                int frames = word.Length > 2 ? int.Parse(word[2]) : 1;
                Engine.HoldKey(Enum.Parse<KeyCode>(word[1]), frames);
                Frames(frames);
                break;
            case "scroll":
                Engine.Scroll(float.Parse(word[1]));
                Frames(1);
                break;
            case "wait":
                Frames((int)Math.Round(float.Parse(word[1]) / Engine.DeltaTime));
                break;
            case "look":
                Look();
                break;
            default:
                Output.WriteLine("commands: mouse X Y, at NAME, down, up, click, key NAME [FRAMES], scroll N, wait SECONDS, look");
                break;
        }
    }

    static void Frames(int count)
    {
        for (int i = 0; i < count && !Engine.Quit; i++)
        {
            Engine.Frame();
            foreach (string log in Engine.Logs.Skip(logsShown))
            {
                Output.WriteLine("log " + log);
            }
            logsShown = Engine.Logs.Count;
            ShowLoad();
            string now = string.Join(Environment.NewLine, Engine.Drawn.Select(d => "gui " + d));
            if (now != gui)
            {
                gui = now;
                Output.WriteLine(now.Length == 0 ? "gui cleared" : now);
            }
            if (Engine.Quit)
            {
                Output.WriteLine("quit");
            }
        }
    }

    static void ShowLoad()
    {
        if (Engine.Loads != loadsShown)
        {
            loadsShown = Engine.Loads;
            Output.WriteLine("level " + Engine.Level);
        }
    }

    /// <summary>In pixels: a GUITexture's place on screen, or where the camera sees the object.</summary>
    static Vector3 ScreenPoint(GameObject g)
    {
        if (g.GetComponent<GUITexture>())
        {
            return new Vector3(g.transform.position.x * Screen.width, g.transform.position.y * Screen.height, 0);
        }
        return Camera.main.WorldToScreenPoint(g.transform.position);
    }

    static void Look()
    {
        Output.WriteLine("screen " + Screen.width + "x" + Screen.height + ", level " + Engine.Level);
        foreach (string d in Engine.Drawn)
        {
            Output.WriteLine("gui " + d);
        }
        foreach (GUITexture t in Object.FindObjectsOfType<GUITexture>().Where(t => t.enabled))
        {
            Output.WriteLine("texture " + t.name + " [" + (t.texture ? t.texture.name : "none") + "] " + t.color + " at " + (Vector2)ScreenPoint(t.gameObject));
        }
        Camera camera = Camera.main;
        foreach (Renderer r in Object.FindObjectsOfType<Renderer>())
        {
            Vector3 p = ScreenPoint(r.gameObject);
            bool shown = r.enabled && camera.cullingMask != 0 && p.z > 0;
            Output.WriteLine("object " + r.name + " (" + r.tag + ") at " + (Vector2)p + " " + r.material.color + (shown ? " shown" : " hidden"));
        }
    }
}
