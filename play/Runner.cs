using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The start: does the engine's host part for the game. It reads commands from standard input, one a line,
/// until the input ends or the game quits, and after each prints what the screen would show.
///   frames N [Name=value ...]     runs N frames of 0.02 s holding those inputs; inputs not named are released
///   click OBJECT METHOD [ARG]     calls a public method of a behaviour on that active object, as a UI button does;
///                                 a scene it loads comes at the end of the next frame
/// </summary>
public static class Runner
{
    public static void Main()
    {
        Start();
        Console.Write(Screen());
        for (string line; !Host.QuitRequested && (line = Console.ReadLine()) != null;)
        {
            Console.Write(Run(line));
        }
    }

    /// <summary>Registers the scenes and prefabs and loads the Start scene.</summary>
    public static void Start()
    {
        Scenes.Register();
        Host.QuitRequested = false;
        Host.Held.Clear();
        Host.Load("Start");
    }

    public static string Run(string line)
    {
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        try
        {
            if (words.Length > 1 && words[0] == "frames")
            {
                Host.Held.Clear();
                foreach (string[] input in words.Skip(2).Select(w => w.Split('=')))
                {
                    Host.Held[input[0]] = float.Parse(input[1], CultureInfo.InvariantCulture);
                }
                for (int i = int.Parse(words[1]); i > 0 && !Host.QuitRequested; i--)
                {
                    Host.Frame();
                }
            }
            else if (words.Length > 2 && words[0] == "click")
            {
                Click(words[1], words[2], words.Skip(3).ToArray());
            }
            else if (words.Length > 0)
            {
                Console.Error.WriteLine("unknown command: " + line);
            }
        }
        catch (Exception e)
        {
            Console.Error.WriteLine(e.InnerException ?? e);
        }
        return Screen();
    }

    private static void Click(string objectName, string methodName, string[] arguments)
    {
        GameObject target = Host.Objects.First(o => o.name == objectName && o.activeInHierarchy);
        var (behaviour, method) = target.GetComponentsInChildren<MonoBehaviour>()
            .Select(b => (b, b.GetType().GetMethod(methodName)))
            .First(pair => pair.Item2 != null);
        object[] values = method.GetParameters()
            .Select((p, i) => Convert.ChangeType(arguments[i], p.ParameterType, CultureInfo.InvariantCulture))
            .ToArray();
        method.Invoke(behaviour, values);
    }

    /// <summary>The scene; in a level the HUD, the music, the game over screen, the machines and the players.</summary>
    public static string Screen()
    {
        var screen = new StringBuilder("scene " + Host.SceneName + "\n");
        var hud = (HudManager)UnityEngine.Object.FindObjectOfType(typeof(HudManager));
        var music = (AudioManagerScript)UnityEngine.Object.FindObjectOfType(typeof(AudioManagerScript));
        var game = (GameController)UnityEngine.Object.FindObjectOfType(typeof(GameController));
        if (hud && music && game)
        {
            screen.Append($"timer {((Text)Scenes.Get(hud, "uiTimer")).text}");
            screen.Append($" | total {((Slider)Scenes.Get(hud, "durabilitySlider")).value:0.0}");
            screen.Append($" | music {((AudioSource)Scenes.Get(music, "audioSource")).clip?.name}");
            screen.Append($" | alarm {(((AudioSource)Scenes.Get(music, "secondarySource")).isPlaying ? "on" : "off")}");
            screen.Append($" | game over {game.GameOverScreen.GetComponent<CanvasGroup>().alpha:0.00}\n");
        }
        var sliders = hud ? (Dictionary<string, GameObject>)Scenes.Get(hud, "_repairSliders") : null;
        foreach (GameObject gameObject in Host.Objects.Where(o => o.activeInHierarchy))
        {
            if (gameObject.GetComponent<MachineScript>() is MachineScript machine)
            {
                screen.Append($"{machine.name} at {(Vector2)machine.transform.position} durability {machine.Durability:0.0}");
                if (sliders != null && sliders.TryGetValue(machine.key, out GameObject bar) && bar.activeSelf)
                {
                    screen.Append($" slider {bar.GetComponent<Slider>().value:0.0}");
                }
                screen.Append('\n');
            }
            if (gameObject.GetComponent<AltPlayerScript>() is AltPlayerScript player)
            {
                screen.Append($"{player.name} at {(Vector2)player.transform.position}");
                screen.Append(player.isRepairing ? " repairing" : "");
                screen.Append((bool)Scenes.Get(player, "isClimbing") ? " climbing" : "");
                screen.Append('\n');
            }
        }
        return screen.ToString();
    }
}
