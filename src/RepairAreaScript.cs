/*
 * A repair zone. While a playerTag-tagged player stands in its trigger holding PlayerScript's
 * repair button, it dispatches a +1 durability change for the key set through SetWearableKey.
 * Until that key is a non-blank string, the zone does nothing.
 */
using UnityEngine;

public class RepairAreaScript : MonoBehaviour
{
    [Header("Collider Settings")]
    [SerializeField] private float xSize = 0.5f;

    [SerializeField] private string playerTag = "Player";

    [SerializeField] private float xOffset;
    private BoxCollider2D bc;

    private float repairInterval = 1f;
    private string wearableKey;

    private float period;
    private bool busy;

    private void Awake()
    {
        bc = GetComponent<BoxCollider2D>();
    }

    private void Start()
    {
        busy = false;
    }

    /// <summary>
    /// Binds this area to the machine key that its repairs target.
    /// </summary>
    public void SetWearableKey(string key)
    {
        wearableKey = key;
    }

    private void OnTriggerStay2D(Collider2D collision)
    {
        if (!busy)
        {
            if (!string.IsNullOrWhiteSpace(wearableKey))
            {
                if (collision.CompareTag(playerTag))
                {
                    if (collision.gameObject.GetComponent<PlayerScript>().Repairing)
                    {
                        // One point arrives every repairInterval seconds of held repair.
                        if (period > repairInterval)
                        {
                            period = 0f;
                            Singleton<EventDispatcher>.instance.DispatchChangeDurability(wearableKey, 1);
                        }
                        // period advances only while repair is held, so releasing pauses the count
                        // rather than resetting it.
                        period += Time.deltaTime;
                    }
                }
            }
        }
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        busy = false;
    }
}
