/*
 * Builds small scenes by hand for the parts Level1 lacks. Scene registers a builder under "Parts"
 * that lays down static ground and a physics player carrying PlayerScript, then runs the test's
 * own part builder. It then loads the scene, plays two frames and returns the player. Stairs, a
 * RepairArea bound to a machine by key, and the RandomElement extension each get their own test.
 */
using System;
using UnityEngine;
using Xunit;

/// <summary>The parts that Level1 does not use, each in a small scene laid out here.</summary>
public class PartsTests : GameTest
{
    /// <summary>Ground from x -11 to -1 and a PlayerScript player on layer 15 standing on it, plus the given parts.</summary>
    private static GameObject Scene(float playerX, Action parts)
    {
        Host.Scenes["Parts"] = () =>
        {
            // Centred at -6 with height 1, the ground's top sits at y 0, where the one-unit-tall
            // player centred at 0.5 stands.
            Static(Scenes.Make("Ground", -6f, -0.5f, tag: "Ground"), 10f, 1f, false);
            GameObject player = Scenes.Make("Player", playerX, 0.5f, layer: 15);
            player.AddComponent<Rigidbody2D>();
            Scenes.Box(player, 0.8f, 1f);
            player.AddComponent<Animator>();
            player.AddComponent<SpriteRenderer>();
            player.AddComponent<PlayerScript>();
            Scenes.Make("GroundCheck", 0f, -0.5f, player);
            parts();
        };
        Host.Load("Parts");
        Run("frames 2");
        return Find("Player");
    }

    private static void Static(GameObject gameObject, float width, float height, bool trigger)
    {
        Scenes.Box(gameObject, width, height, trigger);
        // A static body keeps the collider fixed against the player's physics.
        gameObject.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Static;
    }

    [Fact]
    public void StairsPlayer_WalksOnGround_ClimbsTheStairs_AndCannotWalkInTheAir()
    {
        GameObject player = Scene(-3f, () =>
        {
            // StairsEnd spans x -1 to 1, carrying the ground on under the stairs. The stairs are a
            // trigger from y 0.3 to 5.7, that is 3 ± 2.7.
            Static(Scenes.Make("StairsEnd", 0f, -0.5f, tag: "StairsEnd"), 2f, 1f, false);
            Static(Scenes.Make("Stairs", 0f, 3f, tag: "Stairs"), 1f, 5.4f, true);
        });
        // The scene gave the player no tag, so PlayerScript sets this one.
        Assert.Equal("Player", player.tag);

        Run("frames 10 Horizontal_P1=1");
        Assert.Equal(3f, player.GetComponent<Rigidbody2D>().velocity.x);
        // Walking right until x reaches 0 puts the player inside the stairs trigger.
        HoldUntil("Horizontal_P1=1", () => player.transform.position.x >= 0f);
        Run("frames 50 Vertical_P1=1");
        Assert.InRange(player.transform.position.y, 3f, 3.5f);
        Assert.Equal(0f, player.GetComponent<Rigidbody2D>().gravityScale);

        float x = player.transform.position.x;
        // Once the player is up on the stairs, horizontal input no longer moves it.
        Run("frames 10 Horizontal_P1=1");
        Assert.Equal(x, player.transform.position.x);
    }

    [Theory]
    [InlineData("Machine_9", 83f)]
    [InlineData(" ", 80f)]
    public void RepairArea_KeyedToAMachine_AddsAPointForEachSecondOfHeldRepair(string key, float durability)
    {
        Scene(-5f, () =>
        {
            var prefab = (GameObject)Resources.Load("Prefabs/Machine");
            GameObject machine = UnityEngine.Object.Instantiate(prefab, new Vector3(-9f, 0.75f), Quaternion.identity);
            // The key Machine_9 is how both Hit and the repair area address this machine.
            machine.GetComponent<MachineScript>().key = "Machine_9";
            machine.SetActive(true);
            Scenes.Box(Scenes.Make("RepairArea", -5f, 0.75f), 2f, 1.5f, true).gameObject.AddComponent<RepairAreaScript>();
        });
        Hit("Machine_9", -20f);
        // With the matching key, 160 frames of held Repair add three points, taking 80 to 83. The
        // blank key matches no machine, so its durability stays at 80.
        Find("RepairArea").GetComponent<RepairAreaScript>().SetWearableKey(key);

        Run("frames 160 Repair_P1=1");

        // The scene holds a single machine, so FindObjectOfType returns it.
        Assert.Equal(durability, ((MachineScript)UnityEngine.Object.FindObjectOfType(typeof(MachineScript))).Durability);
    }

    [Fact]
    public void RandomElement_ReturnsAnElement_AndThrowsOnAnEmptySequence()
    {
        int[] items = { 1, 2, 3 };

        Assert.Contains(items.RandomElement(), items);
        // An empty sequence throws instead of returning a default element.
        Assert.Throws<ArgumentOutOfRangeException>(() => new int[0].RandomElement());
    }
}
