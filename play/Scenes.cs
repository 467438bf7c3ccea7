/*
 * Builds in code the objects the game scripts would get from the engine's scene files. Register
 * stores a factory for each scene name in Host.Scenes, and Host.Load later calls it to create that
 * scene. Register also stores inactive machine and durability-bar templates with Resources.
 * Private serialized fields are filled and read through reflection with Set and Get, which
 * Runner.Screen also uses to read HUD and audio state. Colliders are sized so that objects rest on
 * the ground top at y 0.
 */
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Lays out the game's scenes and prefabs the way the scripts expect them, as the engine would from its scene
/// files: tags, layers and serialized fields set. Art and sound are blank placeholders.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// Player turns these into the masks 1&lt;&lt;8 = 256 for ground and 1&lt;&lt;9 = 512 for
    /// ladders, so the ground and the platform share the ground mask.
    /// </summary>
    public const int GroundLayer = 8;
    public const int LadderLayer = 9;

    public static void Register()
    {
        // Scenes are factories run only when Host.Load asks for that name; the Start scene is just
        // a Menu object with a LevelManager, the object that "click Menu ..." commands reach.
        Host.Scenes["Start"] = () => Make("Menu").AddComponent<LevelManager>();
        Host.Scenes["Level1"] = Level1;

        GameObject machine = Make("Machine", tag: "Machine");
        Box(machine, 1.5f, 1.5f, true);
        machine.AddComponent<Animator>();
        machine.AddComponent<MachineScript>();
        foreach (string sound in new[] { "RepairSound", "ExplosionSound" })
        {
            // Each sound is a child AudioSource named after its clip, so it can be found by name,
            // as the tests' Sound helper does.
            Make(sound, parent: machine).AddComponent<AudioSource>().clip = Clip(sound);
        }
        // The template is left inactive, so the activeInHierarchy filters in Runner and the tests
        // skip it.
        machine.SetActive(false);
        Resources.Register("Prefabs/Machine", machine);

        var bar = new GameObject("DurabilityBar");
        bar.AddComponent<RectTransform>();
        bar.AddComponent<Slider>();
        bar.SetActive(false);
        Resources.Register("Prefabs/DurabilityBar", bar);
    }

    /// <summary>
    /// Ground top at y 0; ten machine spawn points along it; player spawns at x 12.5 to 14; a one-way platform at
    /// y 3 from x 14 to 20; a ladder at x 16 from the ground to a player's height above the platform.
    /// </summary>
    private static void Level1()
    {
        GameObject controller = Make("GameController");
        StageController stage = controller.AddComponent<StageController>();
        // Both controllers share one object named GameController, so finding that name reaches the
        // StageController too.
        GameController game = controller.AddComponent<GameController>();
        stage.MachineSpawnPoints = Make("MachineSpawnPoints");
        for (int i = 0; i < 10; i++)
        {
            // Spawn x = -16 + 3i gives -16, -13, … 11; y 0.75 is half the 1.5-high machine box, so
            // a machine placed there sits on the ground.
            Make("MachineSpawnPoint", -16f + 3f * i, 0.75f, stage.MachineSpawnPoints);
        }
        stage.PlayerSpawn = Make("PlayerSpawn");
        for (int i = 0; i < 4; i++)
        {
            // Spawns at x 12.5, 13, 13.5 and 14; y 0.5 is half the 1-high player box.
            Make("PlayerSpawnPoint", 12.5f + 0.5f * i, 0.5f, stage.PlayerSpawn);
        }
        for (int n = 1; n <= 4; n++)
        {
            stage.PlayerPrefabs.Add(Player(n));
        }

        GameObject hud = Make("HUD");
        hud.AddComponent<RectTransform>();
        hud.AddComponent<Canvas>();
        HudManager hudManager = hud.AddComponent<HudManager>();
        Set(hudManager, "durabilitySlider", Make("TotalDurability", parent: hud).AddComponent<Slider>());
        Set(hudManager, "uiTimer", Make("Timer", parent: hud).AddComponent<Text>());
        game.GameOverScreen = Make("GameOverScreen", parent: hud);
        game.GameOverScreen.AddComponent<CanvasGroup>();

        GameObject audio = Make("Audio");
        audio.AddComponent<AudioSource>();
        AudioManagerScript music = audio.AddComponent<AudioManagerScript>();
        music.normalAudio = Clip("normal");
        music.intenseAudio = Clip("intense");
        music.alarmAudio = Clip("alarm");

        // A centre at y -0.5 and a height of 1 put the top at y 0; a width of 60 spans x -30 to
        // 30.
        GameObject ground = Make("Ground", 0f, -0.5f, tag: "Ground", layer: GroundLayer);
        Box(ground, 60f, 1f);
        ground.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Static;

        GameObject platform = Make("Platform", 17f, 3f, layer: GroundLayer);
        Box(platform, 6f, 0.2f);
        platform.AddComponent<PlatformEffector2D>();
        platform.AddComponent<VerticalPlatform>();

        // A centre at 2.05 and a height of 4.1 span y 0 to 4.1, which is the platform top at 3.1
        // plus one 1-high player.
        Box(Make("Ladder", 16f, 2.05f, tag: "Stairs", layer: LadderLayer), 1f, 4.1f, true);
    }

    /// <summary>An inactive player template with its own _Pn inputs and a first child at its feet.</summary>
    private static GameObject Player(int n)
    {
        GameObject player = Make("Player");
        player.AddComponent<Rigidbody2D>();
        Box(player, 0.8f, 1f);
        player.AddComponent<Animator>();
        player.AddComponent<SpriteRenderer>();
        player.AddComponent<AudioSource>().clip = Clip("stairs");
        AltPlayerScript script = player.AddComponent<AltPlayerScript>();
        script.HorizontalControl = "Horizontal_P" + n;
        script.VerticalControl = "Vertical_P" + n;
        script.RepairButton = "Repair_P" + n;
        script.whatIsGround = 1 << GroundLayer;
        script.whatIsLadder = 1 << LadderLayer;
        script.distance = 1f;
        script.StairsAudioClip = Clip("stairs");
        script.walkingAudioClip = Clip("walking");
        // Local y -0.5 is the bottom edge of the player's 1-high box, where its feet are.
        Make("GroundCheck", 0f, -0.5f, player);
        player.SetActive(false);
        return player;
    }

    public static GameObject Make(string name, float x = 0f, float y = 0f, GameObject parent = null, string tag = "Untagged", int layer = 0)
    {
        var gameObject = new GameObject(name) { tag = tag, layer = layer };
        // The parent is set before localPosition, so x and y are relative to the parent; with no
        // parent the object is a root and they are world coordinates.
        gameObject.transform.SetParent(parent?.transform);
        gameObject.transform.localPosition = new Vector3(x, y);
        return gameObject;
    }

    public static BoxCollider2D Box(GameObject gameObject, float width, float height, bool trigger = false)
    {
        BoxCollider2D box = gameObject.AddComponent<BoxCollider2D>();
        box.size = new Vector2(width, height);
        box.isTrigger = trigger;
        return box;
    }

    private static AudioClip Clip(string name) => new AudioClip { name = name };

    private const BindingFlags AnyField = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

    /// <summary>Sets a private [SerializeField] field, as the engine does from the scene.</summary>
    public static void Set(object target, string field, object value) => target.GetType().GetField(field, AnyField).SetValue(target, value);

    /// <summary>
    /// GetField finds the runtime type's own fields and inherited public ones; a name it can't find
    /// gives null, and the call then throws NullReferenceException.
    /// </summary>
    public static object Get(object target, string field) => target.GetType().GetField(field, AnyField).GetValue(target);
}
