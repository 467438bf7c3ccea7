/*
 * Tracks one machine's durability between 0 and maxDurability and reacts to keyed EventDispatcher
 * messages. ChangeDurability applies one-off amounts; DPSDurability starts a change applied about
 * once per second. While a playerTag-tagged player in the trigger holds repair, the machine locks
 * onto that collider, dispatches repairAmount for its own key each interval and shows its slider.
 * Releasing repair or leaving hides the slider. Update feeds durability to the animator, applies
 * the stored dps and plays the repair sound during repair. Messages are told apart only by key, so
 * machines sharing a key react to each other's messages.
 */
using System;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

[RequireComponent(typeof(BoxCollider2D))]
public class MachineScript : MonoBehaviour
{
    [Header("Machine Settings")]
    public string key = "machine";

    [SerializeField] private float xOffset;

    public float maxDurability = 100f;

    private Animator anim;
    private BoxCollider2D bc;

    [Header("Collider Settings")]
    [SerializeField] private float xSize = 0.5f;

    [SerializeField] private string playerTag = "Player";

    private float repairInterval = 1f;
    private float repairAmount = 15f;
    private float repairPeriod;
    private Collider2D repairingPlayerCollider;

    private float durability;

    public float Durability => durability;

    private RepairAreaScript repairAreaScript;

    private bool isRepairing;
    private bool beingDamaged;
    private float dps;
    private float period;

    private AudioSource explosionSource;
    private AudioSource repairingSource;

    private AudioSource[] audioSourceList;

    private void Awake()
    {
        repairAreaScript = GetComponent<RepairAreaScript>();
        bc = GetComponent<BoxCollider2D>();
        anim = GetComponent<Animator>();
    }

    private void Start()
    {
        // Durability starts full. Subscribing here needs the dispatcher instance to exist by
        // Start.
        durability = maxDurability;

        Singleton<EventDispatcher>.instance.ChangeDurabilityHandler += ChangeDurability;
        Singleton<EventDispatcher>.instance.DPSDurabilityHandler += DPSDurability;

        repairingPlayerCollider = null;

        beingDamaged = false;
        isRepairing = false;


        audioSourceList = GetComponentsInChildren<AudioSource>();
        // Child audio sources are found by GameObject name. FirstOrDefault gives null when no
        // child has that name.
        repairingSource = audioSourceList.Where(src => src.name == "RepairSound").FirstOrDefault();
        explosionSource = audioSourceList.Where(src => src.name == "ExplosionSound").FirstOrDefault();
    }

    private void DPSDurability(string key, float amount)
    {
        // Only messages for this key start the change. A later call replaces dps rather than
        // adding to it.
        if (key == this.key)
        {
            beingDamaged = true;
            dps = amount;
        }
    }

    private void ChangeDurability(string key, float amount)
    {
        // A non-positive change for this machine while it is repairing or damaged plays the
        // explosion; the change is then applied below.
        if (amount <= 0)
        {
            if (key == this.key && (isRepairing || beingDamaged))
            {
                explosionSource.Play();
            }
        }

        if (key == this.key)
        {
            // Results are clamped to the range. For example, 10 plus -25 gives 0, and 95 plus a 15
            // repair gives 100, which also ends the per-second change.
            if (durability + amount <= 0)
            {
                durability = 0;
                return;
            }

            if (durability + amount >= maxDurability)
            {
                beingDamaged = false;
                durability = maxDurability;
                return;
            }
            durability += amount;
        }
    }

    private void Update()
    {
        anim.SetFloat("Durability", durability);

        // Each time period passes 1 s, dps is added once, as given. A negative dps therefore wears
        // the machine down.
        if (period > 1)
        {
            period = 0;
            if (beingDamaged)
            {
                durability += dps;

            }
        }
        period += Time.deltaTime;

        if (isRepairing)
        {
            if (!repairingSource.isPlaying)
            {
                repairingSource.Play();
            }
        }
        else
        {
            if (repairingSource.isPlaying)
            {
                repairingSource.Stop();
            }
        }
    }

    private void OnTriggerStay2D(Collider2D collision)
    {
        // While a player is repairing, stay callbacks from any other collider are ignored until
        // that player stops or leaves.
        if (repairingPlayerCollider != null)
        {
            if (collision != repairingPlayerCollider)
            {
                return;
            }
        }

        if (!string.IsNullOrWhiteSpace(key))
        {
            if (collision.CompareTag(playerTag))
            {
                // Expects every collider with playerTag to carry AltPlayerScript; that player's
                // own repair button is checked.
                if (collision.gameObject.GetComponent<AltPlayerScript>().Repairing)
                {
                    isRepairing = true;
                    repairingPlayerCollider = collision;

                    // repairPeriod grows only while repair is held, so the first repair lands
                    // after more than 1 s. Dispatching, rather than calling ChangeDurability
                    // directly, reaches every listener with this key.
                    if (repairPeriod > repairInterval)
                    {
                        repairPeriod = 0f;
                        Singleton<EventDispatcher>.instance.DispatchChangeDurability(key, repairAmount);

                        // Durability is already updated here, because the dispatch above ran
                        // ChangeDurability synchronously.
                        Singleton<EventDispatcher>.instance.DispatchShowDurabilitySlider(key, durability, gameObject.transform);
                    }
                    repairPeriod += Time.deltaTime;
                }
                else
                {
                    isRepairing = false;
                    Singleton<EventDispatcher>.instance.DispatchHideDurabilitySlider(key);
                    repairingPlayerCollider = null;
                }
            }
            else
            {
                isRepairing = false;
                Singleton<EventDispatcher>.instance.DispatchHideDurabilitySlider(key);
                repairingPlayerCollider = null;
            }
        }
        else
        {
            isRepairing = false;
            Singleton<EventDispatcher>.instance.DispatchHideDurabilitySlider(key);
            repairingPlayerCollider = null;
        }
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        // Any collider leaving hides the slider, even one that is not the repairing player.
        Singleton<EventDispatcher>.instance.DispatchHideDurabilitySlider(key);
        if (collision == repairingPlayerCollider)
        {
            isRepairing = false;
            repairingPlayerCollider = null;
        }
    }
}
