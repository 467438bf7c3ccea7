using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class StageController : MonoBehaviour
{
    public GameObject MachineSpawnPoints;

    [Header("Random Events")]
    public float minIntervalBetweenEvents = 5;
    public float maxIntervalBetweenEvents = 20;


    public int minMachinesDamaged = 3;
    public int maxMachinesDamaged = 6;

    public float minDamage = 20f;
    public float maxDamage = 50f;

    public float minDPS = 1f;
    public float maxDPS = 5f;

    [Header("Machines")]
    public int machineCount = 8;

    /* Prefab object for machine game object. */
    private GameObject machinePrefab;

    /* Vector3 to offset instantiated machine from the spawn point. */
    private Vector3 machinePositionOffset = new Vector3(2.5f, 1.5f, 0);

    /* List of instantiated machine game objects. */
    private List<GameObject> machineList = new List<GameObject>();

    /* A list of all instantiated machine script components. */
    private List<MachineScript> machineScriptList = new List<MachineScript>();

    /* List to hold all spawn points on the map. */
    private List<Transform> machineSpawnPointList = new List<Transform>();
    private Transform[] machineSpawnPoints;

    /* Amount of spawn points to create. 
       (These are hidden spawn points that will have a machine spawned at a random point of the batch
        to provide a bit of unpredictability for each match)
    */
    private int machineSpawnCount = 10;

    private float totalDurabilityBar = 0f;
    /// <summary>
    /// Percentage of combined max durability, e.g. 240 of 400 gives 60; it is NaN or infinite while
    /// maxTotalDurabilityBar is zero.
    /// </summary>
    public float DurabilityBar { get { return totalDurabilityBar / maxTotalDurabilityBar * 100; } }

    private float maxTotalDurabilityBar;

    public int PlayerCount = 4;
    public List<GameObject> PlayerPrefabs = new List<GameObject>();

    [Header("Player")]
    public LayerMask whatsIsPlayer;
    public GameObject PlayerSpawn;
    private List<GameObject> playerList = new List<GameObject>();
    private List<Transform> spawnPointList = new List<Transform>();

    [Header("Misc")]
    public float intenseThreshold = 30f;
    public float alarmThreshold = 10f;

    private float timeUntilNextEvent;
    private bool intenseMode = false;
    private bool alarmMode = false;

    private void Awake()
    {
        machinePrefab = Resources.Load("Prefabs/Machine") as GameObject;

        /* Create list of machine spawn points and remove root game object at index 0. */
        machineSpawnPointList = MachineSpawnPoints.GetComponentsInChildren<Transform>().ToList();
        // GetComponentsInChildren includes the parent's own Transform first, so dropping the first
        // entry leaves only the actual spawn point children.
        machineSpawnPointList.Remove(machineSpawnPointList.First());

        machineSpawnPoints = machineSpawnPointList.ToArray();
        
        InstantiateMachines();

        // Overwrites the Inspector value before Start spawns players; if the key is absent the
        // result is 0 and no players spawn.
        PlayerCount = PlayerPrefs.GetInt("PlayerNum");
    }

    void Start()
    {
        CreateSpawnPointList();
        InstantiatePlayers();

        // Set to infinity until the first Update sums real durability.
        totalDurabilityBar = Mathf.Infinity;

        timeUntilNextEvent = 3f;
    }

    private void Update()
    {
        // Rebuilt from zero every frame so it always reflects current machine durability.
        totalDurabilityBar = 0;
        foreach (MachineScript machine in machineScriptList)
        {
            totalDurabilityBar += machine.Durability;
        }

        EventDispatcher.instance.DispatchTotalDurabilitySlider(DurabilityBar);
        
        RandomizeEvents();
    }

    private void LateUpdate()
    {
        // Checked lowest first so alarm wins over intense; the second test repeats the alarm bound
        // the first branch already excludes.
        if (DurabilityBar <= alarmThreshold)
        {
            alarmMode = true;
            EventDispatcher.instance.DispatchAlarmAudio();
        }
        else if (DurabilityBar <= intenseThreshold && DurabilityBar > alarmThreshold)
        {
            intenseMode = true;
            alarmMode = false;
            EventDispatcher.instance.DispatchStopAlarmAudio();
            EventDispatcher.instance.DispatchIntenseAudio();
        }
        else
        {
            // Above the intense threshold; alarmMode is left untouched here.
            intenseMode = false;
            EventDispatcher.instance.DispatchNormalAudio();
        }
    }

    private void RandomizeEvents()
    {
        if (timeUntilNextEvent <= 0)
        {
            /* Choose amount of machines to damage. */
            int machinesDamaged = UnityEngine.Random.Range(minMachinesDamaged, maxMachinesDamaged + 1);
            // Clamped to the machine count so the distinct-index loop below can always finish;
            // without it, asking for more machines than exist would retry forever.
            machinesDamaged = Mathf.Min(machinesDamaged, machineScriptList.Count);

            /* List to hide already damaged machines to prevent double damaging. */
            List<int> damagedMachineIndices = new List<int>();

            for (int i = 0; i < machinesDamaged; i++)
            {
                int index = UnityEngine.Random.Range(0, machineScriptList.Count);

                /* Check if machine has already been chosen as random. */
                while (damagedMachineIndices.Contains(index))
                {
                    index = UnityEngine.Random.Range(0, machineScriptList.Count);
                }

                /* Index is valid (no machine yet damaged), so add to list. */
                damagedMachineIndices.Add(index);

                float DPS = UnityEngine.Random.Range(minDPS, maxDPS);
                float damage = UnityEngine.Random.Range(minDamage, maxDamage);

                // DPS is sent negative so the machine drains over time; the instant hit below is
                // negative for the same reason.
                EventDispatcher.instance.DispatchDPSDurability(machineScriptList[index].key, -DPS);
                EventDispatcher.instance.DispatchChangeDurability(machineScriptList[index].key, -damage);
            }

            // The next event lands 5 to 20 seconds out with the default limits; the countdown
            // continues below this frame.
            timeUntilNextEvent = UnityEngine.Random.Range(minIntervalBetweenEvents, maxIntervalBetweenEvents);
        }

        timeUntilNextEvent -= Time.deltaTime;
    }

    private void InstantiateMachines()
    {
        /* Array of machines up to count of spawn points. */
        int[] iter = Enumerable.Range(0, Mathf.Min(machineSpawnCount, machineSpawnPoints.Length)).ToArray();

        /* Randomized array of machines. This combination allows for a random selection of machines. */
        System.Random rnd = new System.Random();
        // Shuffles the spawn indices so the first machineCount entries pick distinct random spawn
        // points; machineCount must not exceed machineSpawnCount or the spawn point count.
        int[] machines = iter.OrderBy(x => rnd.Next()).ToArray();

        maxTotalDurabilityBar = 0;
        for (int i = 0; i < machineCount; i++)
        {
            string name = "Machine_" + (i + 1);
            GameObject machineInstance = Instantiate(machinePrefab, machineSpawnPoints[machines[i]].position, Quaternion.identity);
            machineInstance.name = name;

            machineInstance.SetActive(true);

            MachineScript machineScript = machineInstance.GetComponent<MachineScript>();
            machineScriptList.Add(machineScript);
            machineScript.key = name;

            machineList.Add(machineInstance);

            // The gauge's denominator, summed from each machine's max durability at spawn time.
            maxTotalDurabilityBar += machineScript.maxDurability;
        }

    }

    /* Creates playerSpawnPointList by copying all children of spawn point. */
    private void CreateSpawnPointList()
    {
        spawnPointList = PlayerSpawn.GetComponentsInChildren<Transform>().ToList();
        // Drops the PlayerSpawn root's own Transform, which GetComponentsInChildren returns first.
        spawnPointList.Remove(spawnPointList.First());
    }

    private void InstantiatePlayers()
    {
        for (int i = 0; i < PlayerCount; i++)
        {
            // Each player consumes the first prefab and spawn point and they are removed, so
            // PlayerCount must not exceed either list's length.
            var playerInstance = Instantiate(PlayerPrefabs.First(), spawnPointList.First().position, Quaternion.identity);
            PlayerPrefabs.Remove(PlayerPrefabs.First());
            spawnPointList.Remove(spawnPointList.First());

            playerInstance.name = "Player_" + (i + 1);
            playerInstance.SetActive(true);
            playerList.Add(playerInstance);
        }
    }
}

public static class EnumerableExtensions
{
    public static T RandomElement<T>(this IEnumerable<T> enumerable)
    {
        return enumerable.RandomElementUsing<T>(new System.Random());
    }

    public static T RandomElementUsing<T>(this IEnumerable<T> enumerable, System.Random rand)
    {
        // Next's upper bound is exclusive, so the index stays within the sequence; an empty
        // sequence makes Count zero and ElementAt(0) then throws.
        int index = rand.Next(0, enumerable.Count());
        return enumerable.ElementAt(index);
    }
}
