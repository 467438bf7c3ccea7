/*
 * Tags its object as a platform and lets callers rotate its cached 2D platform effector.
 */
using UnityEngine;

public class VerticalPlatform : MonoBehaviour
{
    private PlatformEffector2D effector;
    public float waitTime;

    private void Awake()
    {
        effector = GetComponent<PlatformEffector2D>();
    }

    private void Start()
    {
        gameObject.tag = "Platform";
    }

    private void Update()
    {
        
    }

    /// <summary>
    /// Awake must have run first, because the effector is cached there.
    /// </summary>
    public void SetRotationalOffset(float angle)
    {
        effector.rotationalOffset = angle;
    }
}
