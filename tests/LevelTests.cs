/*
 * Drives the Level1 game end to end through the base class's command runner. Menu clicks load a
 * scene, and "frames N" commands advance play with the named inputs held. Each command returns a
 * screen text, and the assertions search its scene, HUD, player and machine lines. Durability
 * changes and drains go straight through the event dispatcher. Several tests read private fields
 * by name through Scenes.Get.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class LevelTests : GameTest
{
    [Fact]
    public void Menu_LoadLevelWithPlayers_StoresPlayerNumAndLoadsLevel1()
    {
        // The suffix after the underscore sets both the stored PlayerNum and how many players
        // spawn: with 2, Player_2 appears and Player_3 does not.
        Run("click Menu LoadLevelWithPlayers Level1_2");
        string screen = Run("frames 2");

        Assert.Equal(2, PlayerPrefs.GetInt("PlayerNum"));
        Assert.StartsWith("scene Level1", screen);
        Assert.Contains("Player_2 at", screen);
        Assert.DoesNotContain("Player_3", screen);
    }

    [Theory]
    [InlineData("Level1", "IndexOutOfRangeException")]
    [InlineData("Level1_x", "FormatException")]
    public void Menu_MalformedValue_IsLoggedAndTheMenuStays(string value, string error)
    {
        // A value without an underscore and one whose suffix is not a number each throw. The
        // exception lands in the error writer the base class installed, and the menu scene stays
        // loaded.
        Run("click Menu LoadLevelWithPlayers " + value);

        Assert.StartsWith("scene Start", Run("frames 1"));
        Assert.Contains(error, errors.ToString());
    }

    [Fact]
    public void Menu_QuitRequest_EndsTheProgram()
    {
        // Main reads its commands from standard input and the quit request comes first, so if it
        // ends the program, the load and frame after it never run and no Level1 scene is printed.
        Console.SetIn(new StringReader("click Menu QuitRequest\nclick Menu LoadLevel Level1\nframes 1\n"));
        var output = new StringWriter();
        Console.SetOut(output);

        Runner.Main();

        Assert.DoesNotContain("Level1", output.ToString());
    }

    [Theory]
    [InlineData(10)]
    [InlineData(8)]
    public void LevelStart_PlacesEightMachinesAtDistinctSpawnPointsAndThePlayersAtTheirs(int spawnPoints)
    {
        // Keeps the original Level1 builder so the replacement can run it first and then trim the
        // spawn points.
        Action level1 = Host.Scenes["Level1"];
        Host.Scenes["Level1"] = () =>
        {
            level1();
            // GetComponentsInChildren returns the parent's own Transform first, hence the extra 1.
            // With spawnPoints 8, every point past the eighth is detached, leaving exactly as many
            // points as machines.
            foreach (Transform point in Find("MachineSpawnPoints").GetComponentsInChildren<Transform>().Skip(1 + spawnPoints))
            {
                // Unparenting removes the point from the later GetComponentsInChildren search, so
                // a machine placed there would fail the containment check.
                point.SetParent(null);
            }
        };
        Level(3);

        Vector2[] machinePoints = Find("MachineSpawnPoints").GetComponentsInChildren<Transform>().Skip(1).Select(t => (Vector2)t.position).ToArray();
        MachineScript[] machines = All<MachineScript>();
        Assert.Equal(Enumerable.Range(1, 8).Select(i => "Machine_" + i), machines.Select(m => m.name));
        // With eight points for eight machines, eight distinct positions force each point to be
        // used once.
        Assert.Equal(8, machines.Select(m => (Vector2)m.transform.position).Distinct().Count());
        Assert.All(machines, m => Assert.Contains((Vector2)m.transform.position, machinePoints));
        float[] playerPoints = Find("PlayerSpawn").GetComponentsInChildren<Transform>().Skip(1).Select(t => t.position.x).ToArray();
        Assert.Equal(new[] { "Player_1", "Player_2", "Player_3" }, All<AltPlayerScript>().Select(p => p.name));
        Assert.Equal(playerPoints.Take(3), All<AltPlayerScript>().Select(p => p.transform.position.x));
    }

    [Fact]
    public void LevelStart_WithoutPlayerNum_HasNoPlayers()
    {
        // With a stored count of zero, plain LoadLevel still builds all eight machines but no
        // player.
        PlayerPrefs.SetInt("PlayerNum", 0);
        Run("click Menu LoadLevel Level1");
        Run("frames 2");

        Assert.Equal(8, All<MachineScript>().Length);
        Assert.Empty(All<AltPlayerScript>());
    }

    [Fact]
    public void Hud_ShowsTheCountdownAndTheTotalAsAPercentage()
    {
        Run("click Menu LoadLevelWithPlayers Level1_1");
        // After these 50 frames the three-minute countdown reads 02:59.
        Assert.Contains("timer 02:59 | total 100.0", Run("frames 50"));

        // The total is a percentage of the summed durabilities: eight machines at 100 give 800,
        // and 760 of 800 reads 95.0.
        Hit("Machine_1", -40f);
        Assert.Contains("total 95.0", Run("frames 1"));
    }

    [Fact]
    public void DamageEvent_AfterThreeSeconds_DrainsThreeToSixMachinesWithAnExplosion()
    {
        Level(1);
        // These frames stay short of the first damage event, so every machine is still full; the
        // next 110 frames cross it.
        Run("frames 140");
        Assert.All(All<MachineScript>(), m => Assert.Equal(100f, m.Durability));

        string screen = Run("frames 110");

        MachineScript[] damaged = All<MachineScript>().Where(m => m.Durability < 100f).ToArray();
        // An event leaves between three and six machines damaged, each at 40 to 80.
        Assert.InRange(damaged.Length, 3, 6);
        Assert.All(damaged, m => Assert.InRange(m.Durability, 40f, 80f));
        Assert.All(damaged, m => Assert.True(Sound(m, "ExplosionSound").isPlaying));
        Assert.DoesNotContain("total 100.0", screen);
    }

    [Fact]
    public void Music_GoesIntenseAtThirtyPercent_AlarmSoundsAtTenAndStopsAboveIt()
    {
        Level(1);
        // Applies one change to every machine, so all stay equal and the total percentage equals
        // each machine's durability. The next frame's screen is returned.
        string Total(float change)
        {
            foreach (MachineScript machine in All<MachineScript>())
            {
                Hit(machine.key, change);
            }
            return Run("frames 1");
        }

        // Trace: 100 - 75 gives 25, below 30, so the music turns intense; 25 - 16 gives 9, below
        // 10, so the alarm sounds; +5 gives 14, the alarm stops and the music stays intense; +20
        // gives 34 and the music returns to normal.
        Assert.Contains("total 25.0 | music intense | alarm off", Total(-75f));
        Assert.Contains("total 9.0 | music intense | alarm on", Total(-16f));
        Assert.Contains("total 14.0 | music intense | alarm off", Total(5f));
        Assert.Contains("total 34.0 | music normal | alarm off", Total(20f));
    }

    [Fact]
    public void Repair_HoldingRepairInsideAMachine_AddsFifteenASecondUpToTheMaximumAndShowsItsSlider()
    {
        Level(1);
        // No random event can touch the machines, so durability changes only through the hits and
        // repairs made here.
        WithoutDamageEvents();
        // The rightmost machine is reached by walking left until the player is within 0.1 of its
        // x.
        MachineScript machine = All<MachineScript>().OrderBy(m => m.transform.position.x).Last();
        Hit(machine.key, -50f);
        // Repair held before reaching any machine changes nothing, so durability is still 50.
        Run("frames 10 Repair_P1=1");
        Assert.Equal(50f, machine.Durability);

        HoldUntil("Horizontal_P1=-1", () => Position("Player_1").x < machine.transform.position.x + 0.1f);
        // One frame of Repair starts the repair where the player stands. The 160 frames after it,
        // with left also held, show the player stays put and add 45, for 95.
        Run("frames 1 Repair_P1=1");
        float standing = Position("Player_1").x;
        string screen = Run("frames 160 Repair_P1=1 Horizontal_P1=-1");

        Assert.Equal(standing, Position("Player_1").x);
        Assert.Equal(95f, machine.Durability);
        // The screen lists a slider for the machine being repaired, showing the same value as its
        // durability.
        Assert.Contains($"{machine.name} at {(Vector2)machine.transform.position} durability 95.0 slider 95.0", screen);
        Assert.Contains("Player_1 at " + Position("Player_1") + " repairing", screen);
        // A hit on another machine must not start this machine's explosion sound.
        Hit(All<MachineScript>().First(m => m != machine).key, -10f);
        Assert.False(Sound(machine, "ExplosionSound").isPlaying);
        // Releasing Repair for a single frame hides the slider.
        Assert.DoesNotContain("slider", Run("frames 1"));
        // Repair resumes and stops at the maximum of 100 rather than running on to 110.
        Run("frames 60 Repair_P1=1");
        Assert.Equal(100f, machine.Durability);
    }

    [Fact]
    public void Repair_OnePlayerAtATime_AndRepairingToFullEndsTheDrain()
    {
        Level(2);
        WithoutDamageEvents();
        MachineScript machine = All<MachineScript>().OrderBy(m => m.transform.position.x).Last();
        Hit(machine.key, -30f);
        // Starts a continuing drain on this machine, which a full repair is expected to end.
        EventDispatcher.instance.DispatchDPSDurability(machine.key, -1f);
        HoldUntil("Horizontal_P1=-1 Horizontal_P2=-1", () => Position("Player_2").x < machine.transform.position.x + 0.1f);
        float before = machine.Durability;

        // Both players hold Repair, yet the gain stays within one repairer's rate less the drain,
        // so the second player adds nothing.
        Run("frames 53 Repair_P1=1 Repair_P2=1");
        Assert.InRange(machine.Durability - before, 13f, 15f);
        // Repair reaches 100; the following 150 frames without repair show the drain no longer
        // lowers it.
        Run("frames 150 Repair_P1=1 Repair_P2=1");
        Assert.Equal(100f, machine.Durability);
        Run("frames 150");
        Assert.Equal(100f, machine.Durability);
    }

    [Fact]
    public void Repair_DroppingOutOfAMachineWhileHoldingRepair_EndsTheRepair()
    {
        Level(1);
        WithoutDamageEvents();
        MachineScript machine = All<MachineScript>().First();
        // Moves the machine up to platform height, right of the ladder.
        machine.transform.position = new Vector3(18f, 3.85f);
        HoldUntil("Horizontal_P1=1", () => Position("Player_1").x > 15.9f);
        // "frames 0" plays no frame and only returns the screen, which here checks that the climb
        // has ended.
        HoldUntil("Vertical_P1=1", () => Position("Player_1").y > 3.5f && !Run("frames 0").Contains("climbing"));
        // Forty idle frames let the player settle on the platform.
        Run("frames 40");
        HoldUntil("Horizontal_P1=1 Repair_P1=1", () => Find("Player_1").GetComponent<AltPlayerScript>().isRepairing);

        // Holding down drops the player through the platform while Repair is still held.
        Run("frames 80 Vertical_P1=-1 Repair_P1=1");
        float x = Position("Player_1").x;
        Run("frames 10 Horizontal_P1=1 Repair_P1=1");

        // Back on the ground at 0.5, ten walking frames move 0.9, the same as an unhindered walk,
        // so the repair no longer holds the player in place.
        Assert.Equal(0.5f, Position("Player_1").y, 2);
        Assert.Equal(x + 0.9f, Position("Player_1").x, 3);
        Assert.False(Sound(machine, "RepairSound").isPlaying);
        // The machine was never damaged, so one hit leaves exactly 90.
        Hit(machine.key, -10f);
        Assert.Equal(90f, machine.Durability);
    }

    [Fact]
    public void Player_WalksAndFlips_ClimbsTheLadder_AndDropsThroughThePlatform()
    {
        Level(1);
        GameObject player = Find("Player_1");
        // Scenes.Get reads a private field of the script by name.
        AudioSource walking = (AudioSource)Scenes.Get(player.GetComponent<AltPlayerScript>(), "walkingAudioSource");
        Run("frames 10 Horizontal_P1=-1");
        // The player starts at x 12.5, and ten frames of walking left move it 0.9.
        Assert.Equal(12.5f - 0.9f, player.transform.position.x, 3);
        Assert.True(player.GetComponent<SpriteRenderer>().flipX);
        Assert.True(walking.isPlaying);

        // Walks right past 15.9, under the ladder, where climbing snaps x to 16.
        HoldUntil("Horizontal_P1=1", () => player.transform.position.x > 15.9f);
        Assert.False(player.GetComponent<SpriteRenderer>().flipX);
        Run("frames 20 Vertical_P1=1");
        Assert.Equal(16f, player.transform.position.x);
        // Climbing turns gravity off and plays the AudioSource on the player object itself.
        Assert.Equal(0f, player.GetComponent<Rigidbody2D>().gravityScale);
        Assert.True(player.GetComponent<AudioSource>().isPlaying);
        Assert.Contains("Player_1 at (16.00, 1.70) climbing", Run("frames 0"));

        // Climbs until the script leaves its climbing state at the top.
        HoldUntil("Vertical_P1=1", () => !(bool)Scenes.Get(player.GetComponent<AltPlayerScript>(), "isClimbing"));
        Run("frames 40");
        Run("frames 20 Horizontal_P1=1");
        // Stepping off onto the platform puts the player at y 3.6.
        Assert.Equal(3.6f, player.transform.position.y, 2);
        // Ten frames of down start the drop through the platform, and forty more let the player
        // land on the ground at 0.5.
        Run("frames 10 Vertical_P1=-1");
        Run("frames 40");
        Assert.Equal(0.5f, player.transform.position.y, 2);
    }

    [Fact]
    public void Platform_TagsItself_AndTurnedBy180ItBlocksFromBelow()
    {
        Level(1);
        // The platform script sets this tag on its own object.
        Assert.Equal("Platform", Find("Platform").tag);

        // Turned by 180, the platform blocks from below, so the climb stops under it at 2.4
        // instead of reaching 3.6.
        Run("click Platform SetRotationalOffset 180");
        HoldUntil("Horizontal_P1=1", () => Position("Player_1").x > 15.9f);
        Run("frames 80 Vertical_P1=1");

        Assert.Equal(2.4f, Position("Player_1").y, 2);
    }

    [Fact]
    public void GameOver_AtTimeZero_StopsTheTimerAndFadesInOverFiveSeconds()
    {
        Level(1);
        // Set after the load, this short limit runs the countdown out within the next 52 frames.
        Find("GameController").GetComponent<GameController>().timeLimit = 1f;
        CanvasGroup screen = Find("GameOverScreen").GetComponent<CanvasGroup>();

        Assert.Contains("timer 00:00", Run("frames 52"));
        // The fade is about half done 124 frames after the timer reaches zero, and complete 130
        // frames later.
        Run("frames 124");
        Assert.InRange(screen.alpha, 0.45f, 0.55f);
        Run("frames 130");
        Assert.Equal(1f, screen.alpha);
    }

    [Fact]
    public void GameOver_WhenTheTotalDurabilityReachesZero_StopsTheTimer()
    {
        Level(1);
        foreach (MachineScript machine in All<MachineScript>())
        {
            // Eight hits of -100 bring the total to zero, which ends the game just as the time
            // limit does.
            Hit(machine.key, -100f);
        }
        Run("frames 2");
        // uiTimer is private and read by name; its text is captured once the game has ended.
        Text timer = (Text)Scenes.Get(Find("HUD").GetComponent<HudManager>(), "uiTimer");
        string stopped = timer.text;

        Run("frames 100");

        Assert.Equal(stopped, timer.text);
        // After 100 more frames the screen has partly faded in, well short of full.
        Assert.InRange(Find("GameOverScreen").GetComponent<CanvasGroup>().alpha, 0.35f, 0.45f);
    }

    [Fact]
    public void Restart_ThenASecondRoundPlaysInFull()
    {
        Level(2);
        // Restart returns to the menu, so the second load must rebuild its state rather than
        // inherit the first round's.
        Run("click GameController Restart");
        Assert.StartsWith("scene Start", Run("frames 1"));

        Run("click Menu LoadLevelWithPlayers Level1_1");
        // The new round shows a fresh countdown, a full total, normal music, no alarm and an
        // unfaded game-over screen.
        Assert.Contains("timer 02:59 | total 100.0 | music normal | alarm off | game over 0.00", Run("frames 50"));
        // The count of 1 from this load replaces the 2 stored by the first round.
        Assert.Single(All<AltPlayerScript>());
        Hit("Machine_1", -30f);
        Run("frames 1");
        Assert.Equal(70f, Find("Machine_1").GetComponent<MachineScript>().Durability);
        // Eight full machines less 30 is 770, so a lower sum shows the random damage event also
        // fires in the second round.
        Run("frames 200");
        Assert.True(All<MachineScript>().Sum(m => m.Durability) < 770f);
        Assert.DoesNotContain("Exception", errors.ToString());
    }
}
