using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The engine stand-in keeps its state in statics, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test starts the start afresh, in its Start scene, and drives the start's own command runner.</summary>
public abstract class GameTest
{
    protected readonly StringWriter errors = new StringWriter();

    protected GameTest()
    {
        Console.SetError(errors);
        Runner.Start();
    }

    protected static string Run(string line) => Runner.Run(line);

    /// <summary>Loads Level1 through the menu (the load ends the next frame) and plays the level's first frame.</summary>
    protected static void Level(int players)
    {
        Run("click Menu LoadLevelWithPlayers Level1_" + players);
        Run("frames 2");
    }

    protected static GameObject Find(string name) => Host.Objects.First(o => o.name == name && o.activeInHierarchy);

    protected static Vector2 Position(string name) => Find(name).transform.position;

    protected static T[] All<T>() where T : Component =>
        Host.Objects.Where(o => o.activeInHierarchy).Select(o => o.GetComponent<T>()).Where(c => c != null).ToArray();

    /// <summary>Random events damage no machine, so a test that outlasts the first event's 3 s stays exact.</summary>
    protected static void WithoutDamageEvents()
    {
        StageController stage = Find("GameController").GetComponent<StageController>();
        stage.minMachinesDamaged = stage.maxMachinesDamaged = 0;
    }

    protected static void Hit(string key, float amount) => EventDispatcher.instance.DispatchChangeDurability(key, amount);

    protected static AudioSource Sound(Component machine, string name) =>
        machine.GetComponentsInChildren<AudioSource>().Single(s => s.name == name);

    /// <summary>Plays frames holding the inputs until the condition holds.</summary>
    protected static void HoldUntil(string inputs, Func<bool> condition)
    {
        for (int frame = 0; frame < 500 && !condition(); frame++)
        {
            Run("frames 1 " + inputs);
        }
        Assert.True(condition());
    }
}
