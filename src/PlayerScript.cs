/*
 * Drives a first-player character that moves on ground and stairs. Update computes _inputX and
 * _inputY from the axes, then refreshes onGround, onStairs and onStairsEnd with short downward
 * raycasts from the body and the groundCheck child. FixedUpdate writes both inputs into the
 * Rigidbody2D velocity. Because of this order, movement each frame uses the contact flags from the
 * previous frame. Entering a Stairs trigger turns gravity off, and leaving it turns gravity back
 * on.
 */
using UnityEngine;

public class PlayerScript : MonoBehaviour
{
    public string HorizontalControl = "Horizontal_P1";

    public string VerticalControl = "Vertical_P1";

    public string RepairButton = "Repair_P1";

    public bool Repairing => Input.GetButton(RepairButton);
    public bool IsPressingDown => Input.GetAxisRaw(VerticalControl) < -0.5;
    public bool IsPressingUp => Input.GetAxisRaw(VerticalControl) > 0.5;

    public float speed = 3f;
    /// <summary>
    /// When alive is false, Move and Climb stop running, but FixedUpdate keeps applying the last
    /// computed inputs.
    /// </summary>
    public bool alive = true;

    private float _inputX;
    private float _inputY;

    private Rigidbody2D rb;
    private Collider2D playerCollider;
    private Animator anim;

    public bool onStairs, onGround, onStairsEnd;

    private Transform groundCheck;
    private Collider2D otherCollider;

    /// <summary>
    /// Covers every layer except layer 15; used by every IsTouching raycast.
    /// </summary>
    private int layerMask = ~(1 << 15);

    private void Start()
    {
        tag = "Player";
        rb = GetComponent<Rigidbody2D>();
        rb.sleepMode = RigidbodySleepMode2D.NeverSleep;
        playerCollider = GetComponent<Collider2D>();
        anim = GetComponent<Animator>();
        groundCheck = transform.GetChild(0); // Child gameobject Empty
    }

    private void Update()
    {
        if (alive)
        {
            Move();
            Climb();
        }

        // onGround also counts a StairsEnd contact. It reads the previous frame's onStairsEnd,
        // since that flag is refreshed two lines below.
        onGround = IsTouching(groundCheck.position, "Ground", 0.4f) || IsTouching(transform.position, "Ground", 0.4f) || onStairsEnd;
        onStairs = IsTouching(transform.position, "Stairs", 0.01f) || IsTouching(groundCheck.position, "Stairs", 0.01f);
        onStairsEnd = IsTouching(groundCheck.position, "StairsEnd", 0.2f) || IsTouching(transform.position, "StairsEnd", 0.4f);

        Debug.Log("IsPressingUp: " + IsPressingUp + ", IsPressingDown: " + IsPressingDown);
    }

    private void FixedUpdate()
    {
        // Both axes are replaced each physics step, so vertical speed is always _inputY * speed
        // regardless of gravity.
        rb.velocity = new Vector2(_inputX * speed, _inputY * speed);
    }

    private void Flip()
    {
        if (_inputX > 0)
        {
            GetComponent<SpriteRenderer>().flipX = false;
            return;
        }

        if (_inputX < 0)
        {
            GetComponent<SpriteRenderer>().flipX = true;
        }
    }

    private void Move()
    {
        if (onGround)
        {
            // Horizontal input applies only on the ground; in the air x stays 0.
            _inputX = Mathf.Round(Input.GetAxis(HorizontalControl));
            Flip();
        }
        else
        {
            _inputX = 0f;
        }
        anim.SetFloat("X", _inputX);
    }

    private void Climb()
    {
        // Vertical input is accepted on stairs at a stairs end, off the ground, or on the ground
        // while pressing down. For example, on the ground on stairs but not at an end, up gives 0
        // and down gives -1.
        if (onStairs && onStairsEnd || (onStairs && !onGround) || (onStairs && onGround && Mathf.Round(Input.GetAxis(VerticalControl)) < 0))
        {
            _inputY = Mathf.Round(Input.GetAxis(VerticalControl));
        }
        else
        {
            _inputY = 0f;
        }
        anim.SetFloat("Y", _inputY);
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.CompareTag("Stairs"))
        {
            rb.gravityScale = 0;
        }
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        if (collision.CompareTag("Stairs"))
        {
            rb.gravityScale = 1;
        }
    }

    /// <summary>
    /// Returns true only when the first hit within distance below start, excluding layer 15, has a
    /// Rigidbody2D whose GameObject has the given tag. A hit without a rigidbody counts as no
    /// contact.
    /// </summary>
    private bool IsTouching(Vector2 start, string name, float distance)
    {
        RaycastHit2D hit = Physics2D.Raycast(start, Vector2.down, distance, layerMask);

        if (hit && hit.rigidbody != null)
        {
            if (hit.rigidbody.CompareTag(name))
            {
                return true;
            }
            return false;
        }
        return false;
    }
}
