/*
 * Drives a second-player character. It reads the configured axes and button and moves a
 * Rigidbody2D sideways. When an upward raycast finds the ladder layer and up or down is held, it
 * switches into ladder climbing. FixedUpdate handles movement, climbing and gravity. Update only
 * starts and stops the looping stairs and walking sounds, using the climbing flag and the velocity
 * that FixedUpdate leaves behind. Trigger callbacks record the x of touched stairs, which snaps
 * the body while climbing, and set isRepairing while repair is held inside a Machine-tagged
 * trigger. Holding down on a Platform-tagged collider turns that collision off for half a second.
 */
using System.Collections;
using UnityEngine;

public class AltPlayerScript : MonoBehaviour
{
    [Header("Input Names")]
    public string HorizontalControl = "Horizontal_P2";

    public string VerticalControl = "Vertical_P2";
    public string RepairButton = "Repair_P2";

    public bool Repairing => Input.GetButton(RepairButton);
    /// <summary>
    /// A raw axis value past ±0.5 counts as pressed, so small drift near zero does not start
    /// climbing or a platform drop-through.
    /// </summary>
    public bool IsPressingDown => Input.GetAxisRaw(VerticalControl) < -0.5;
    public bool IsPressingUp => Input.GetAxisRaw(VerticalControl) > 0.5;

    [Header("Interaction")]
    public LayerMask whatIsLadder;

    public LayerMask whatIsGround;
    /// <summary>
    /// The same length is used for the upward ladder ray from the body and the downward ground ray
    /// from the groundCheck child.
    /// </summary>
    public float distance;

    public float horizontalSpeed = 4.5f;
    public float verticalSpeed = 3f;

    [Header("Audios")]
    public AudioClip StairsAudioClip;

    public AudioClip walkingAudioClip;

    private Rigidbody2D rb;
    private Collider2D coll;
    private float inputHorizontal;
    private float inputVertical;
    private bool isClimbing;
    private Transform groundCheck;
    private Animator anim;
    private bool onGround;
    /// <summary>
    /// Holds the x of the stairs trigger being touched, with y always stored as 0. Vector2.zero
    /// stands for "no stairs".
    /// </summary>
    private Vector2 stairsPosition;

    private AudioSource stairsAudioSource;

    private bool playStairsAudio;

    private AudioSource walkingAudioSource;
    private bool playwalkingAudio;

    /// <summary>
    /// Set by the trigger callbacks and read in FixedUpdate to freeze horizontal input.
    /// </summary>
    public bool isRepairing = false;

    private void Awake()
    {
        rb = GetComponent<Rigidbody2D>();
        coll = GetComponent<Collider2D>();
        anim = GetComponent<Animator>();
        // The AudioSource already on the object becomes the stairs source. A second one is created
        // for walking so both sounds can play at once.
        stairsAudioSource = GetComponent<AudioSource>();
        walkingAudioSource = gameObject.AddComponent<AudioSource>();
    }

    private void Start()
    {
        gameObject.tag = "Player";
        // NeverSleep keeps the body simulated, so contact callbacks such as OnCollisionStay2D keep
        // firing while the character stands still.
        rb.sleepMode = RigidbodySleepMode2D.NeverSleep;
        // Relies on the first child being the ground-check point.
        groundCheck = transform.GetChild(0);  // Child gameobject Empty
        stairsPosition = Vector2.zero;
        playStairsAudio = false;

        playwalkingAudio = false;
        walkingAudioSource.clip = walkingAudioClip;
        walkingAudioSource.loop = true;
        walkingAudioSource.playOnAwake = false;
        walkingAudioSource.enabled = true;
        walkingAudioSource.volume = 0.75f;
    }

    private void Update()
    {
        // The stairs sound plays only while climbing with up or down held. The isPlaying checks
        // stop the clip from restarting every frame.
        playStairsAudio = isClimbing && (IsPressingDown || IsPressingUp);

        if (playStairsAudio && !stairsAudioSource.isPlaying)
        {
            stairsAudioSource.Play();
        }
        else if (!playStairsAudio && stairsAudioSource.isPlaying)
        {
            stairsAudioSource.Stop();
        }

        // The walking sound follows the x velocity set in FixedUpdate and is silent while
        // climbing.
        playwalkingAudio = !isClimbing && rb.velocity.x != 0;
        if (playwalkingAudio && !walkingAudioSource.isPlaying)
        {
            walkingAudioSource.Play();
        }
        else if (!playwalkingAudio && walkingAudioSource.isPlaying)
        {
            walkingAudioSource.Stop();
        }
    }

    private void FixedUpdate()
    {

        // Repairing locks horizontal input to 0 so the character stays at the machine. The
        // animator flag mirrors isRepairing in both branches.
        if (isRepairing)
        {
            inputHorizontal = 0;
            anim.SetBool("Repairing", isRepairing);
        }
        else
        {
            // Rounding the raw axis snaps input to whole steps. For example, 0.6 becomes 1 and 0.4
            // becomes 0, so speed is 0 or ±horizontalSpeed.
            inputHorizontal = Mathf.Round(Input.GetAxisRaw(HorizontalControl));
            anim.SetBool("Repairing", isRepairing);
        }

        // Only x is overwritten here. y keeps whatever gravity or the climbing block below
        // produces.
        rb.velocity = new Vector2(inputHorizontal * horizontalSpeed, rb.velocity.y);

        Flip();
        anim.SetFloat("X", inputHorizontal);

        // Climbing starts only when a ladder is above and up or down is pressed. Once started, it
        // lasts until the ray stops hitting a ladder, even with no input.
        RaycastHit2D hitInfo = Physics2D.Raycast(transform.position, Vector2.up, distance, whatIsLadder);
        if (hitInfo.collider != null)
        {
            Debug.Log("isClimbing: " + isClimbing);

            if (IsPressingUp || IsPressingDown)
            {
                isClimbing = true;
                anim.SetBool("isClimbing", isClimbing);
            }
        }
        else
        {
            isClimbing = false;
            anim.SetBool("isClimbing", isClimbing);
        }

        // onGround matters only while climbing. On the ground the character may keep walking
        // sideways; in the air x velocity is zeroed.
        hitInfo = Physics2D.Raycast(groundCheck.position, Vector2.down, distance, whatIsGround);
        onGround = hitInfo.collider != null;

        if (isClimbing)
        {
            // Snaps x to the stairs' position so the climb stays aligned. This is skipped when no
            // stairs trigger is recorded.
            if (stairsPosition != Vector2.zero)
            {
                rb.transform.position = new Vector2(stairsPosition.x, gameObject.transform.position.y);
            }
            inputVertical = Mathf.Round(Input.GetAxisRaw(VerticalControl));
            rb.velocity = new Vector2(onGround ? rb.velocity.x : 0, inputVertical * verticalSpeed);
            // Gravity is off while climbing, so releasing input leaves vertical velocity at 0 and
            // holds the character in place. It is restored to 1 otherwise.
            rb.gravityScale = 0f;
        }
        else
        {
            rb.gravityScale = 1f;
        }
    }

    /// <summary>
    /// Zero input leaves flipX as it is, so the sprite keeps facing its last direction.
    /// </summary>
    private void Flip()
    {
        if (inputHorizontal > 0)
        {
            GetComponent<SpriteRenderer>().flipX = false;
            return;
        }

        if (inputHorizontal < 0)
        {
            GetComponent<SpriteRenderer>().flipX = true;
        }
    }

    private void OnCollisionStay2D(Collision2D collision)
    {
        if (collision.gameObject.CompareTag("Platform"))
        {
            // Holding down while touching a Platform turns off collision between it and this
            // collider. The coroutine turns it back on.
            if (IsPressingDown)
            {
                Physics2D.IgnoreCollision(collision.collider, coll, true);
                StartCoroutine(SetCollisionBack(collision.collider, coll));
            }
        }
    }

    /// <summary>
    /// Waits half a second of scaled time, then re-enables collision between the two colliders.
    /// </summary>
    public IEnumerator SetCollisionBack(Collider2D collider, Collider2D coll)
    {
        yield return new WaitForSeconds(0.5f);
        Physics2D.IgnoreCollision(collider, coll, false);
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.gameObject.CompareTag("Stairs"))
        {
            stairsPosition = new Vector2(collision.gameObject.transform.position.x, 0);
        }
    }

    private void OnTriggerStay2D(Collider2D collision)
    {
        // Any trigger other than a Machine clears isRepairing. When several triggers overlap, the
        // result depends on the order of the callbacks.
        if (collision.CompareTag("Machine"))
        {
            if (Repairing)
            {
                isRepairing = true;
            }
            else
            {
                isRepairing = false;
            }
        }
        else
        {
            isRepairing = false;
        }
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        if (collision.gameObject.CompareTag("Stairs"))
        {
            // Leaving the stairs resets the snap target to the "none" value.
            stairsPosition = Vector2.zero;
        }

        if (collision.CompareTag("Machine"))
        {
            isRepairing = false;
        }
    }
}
