using UnityEngine;

/// <summary>
/// Logic for the pieces that stick to the player when they're close enough (like a drone)
/// </summary>
public class MobPart : MonoBehaviour
{
    /// <summary>
    /// Where the piece should return to if it's stuck to the player
    /// </summary>
    private Vector3 startPosition;
    /// <summary>
    /// The rotation the piece should return to if it's stuck to the player
    /// </summary>
    private Vector3 startRotation;
    /// <summary>
    /// Whether the piece should use return logic.
    /// </summary>
    private bool returning;
    /// <summary>
    /// If the piece is stuck to the player or no.
    /// </summary>
    public bool stickInPlace;
    /// <summary>
    /// The maximum speed the piece should return to normal
    /// </summary>
    public float maxSpeed;
    /// <summary>
    /// The maximum rotation speed when returning to the player
    /// </summary>
    public float maxRotateSpeed;

    /// <summary>
    /// Set up state
    /// </summary>
    void Start()
    {
        startPosition = transform.localPosition;
        startRotation = transform.localRotation.eulerAngles;
        stickInPlace = true;
    }

    /// <summary>
    /// If the piece is currently returning to the player, move it closer to the player and continue returning. Otherwise move it back to it's original position
    /// </summary>
    void Update()
    {
        if(stickInPlace)
        {
            if(returning)
            {
                bool isReturning = false;
                isReturning |= ReturnPosition();
                isReturning |= ReturnRotation();
                returning = isReturning;

                if(returning == false)
                {
                    GetComponentInParent<EntityController>().OnMobPartReturned(this);
                    Collider2D coll = GetComponent<Collider2D>();
                    if(coll != null)
                        coll.enabled = true;
                }
            }
            else
                transform.localPosition = startPosition;
        }
    }

    /// <summary>
    /// Return to the previous position if the piece is close enough to the original position to return
    /// </summary>
    /// <returns>True if the object position does not match it's original position</returns>
    private bool ReturnPosition()
    {
        Vector3 dist = (startPosition - transform.localPosition);
        Vector3 forward = dist.normalized;
        float currentDistance = dist.magnitude;
        float newestTimeStep = currentDistance / maxSpeed;

        if(newestTimeStep <= Time.deltaTime)
        {
            transform.localPosition = startPosition;
            return false;
        }

        transform.localPosition += forward * maxSpeed * Time.deltaTime;
        return true;
    }

    private bool ReturnRotation()
    {
        Vector3 current = transform.localRotation.eulerAngles;
        // The shorter way round, so 350 degrees returns to 0 by +10, not by -350.
        Vector3 dist = new Vector3(Mathf.DeltaAngle(current.x, startRotation.x), Mathf.DeltaAngle(current.y, startRotation.y), Mathf.DeltaAngle(current.z, startRotation.z));
        Vector3 closeness = dist / maxRotateSpeed;

        bool rotWasClamped = false;
        if(Mathf.Abs(closeness.x) > Time.deltaTime)
        {
            closeness.x = Mathf.Sign(closeness.x) * Time.deltaTime;
            rotWasClamped = true;
        }

        if(Mathf.Abs(closeness.y) > Time.deltaTime)
        {
            closeness.y = Mathf.Sign(closeness.y) * Time.deltaTime;
            rotWasClamped = true;
        }

        if(Mathf.Abs(closeness.z) > Time.deltaTime)
        {
            closeness.z = Mathf.Sign(closeness.z) * Time.deltaTime;
            rotWasClamped = true;
        }

        transform.localRotation = (rotWasClamped) ? Quaternion.Euler(current + closeness * maxRotateSpeed) : Quaternion.Euler(startRotation);
        return rotWasClamped;
    }

    public void ChangeMode(bool stick, Vector2 velocity = new Vector2())
    {
        if(stickInPlace == stick)
            return;

        stickInPlace = stick;

        if(stickInPlace)
        {
            Debug.Log("Returning!");
            returning = true;
            Destroy(GetComponent<Rigidbody2D>());
            Collider2D coll = GetComponent<Collider2D>();
            if(coll != null)
                coll.enabled = false;
        }
        else
        {
            Rigidbody2D newBody = gameObject.AddComponent<Rigidbody2D>();
            newBody.mass = 1;
            newBody.gravityScale = 1;
            newBody.velocity = velocity;
            newBody.drag = 0.1f;
            newBody.angularDrag = 0.1f;
        }
    }
}
