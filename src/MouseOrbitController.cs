/*
 * Orbits the camera around a target, using mouse input in the editor and touch input on devices.
 * Yaw x, pitch y and distance are the shared state. Dragging turns them and pinching changes
 * distance. A release after a fast last-frame move starts Swipe, which keeps turning with decaying
 * speed, and a short tap raycasts and raises clickAction. Every path rebuilds the pose the same
 * way: rotation from (y, x, 0), with the camera placed distance behind it along -z from the
 * target.
 */
using System;
using System.Collections;
using UnityEngine;

public class MouseOrbitController : MonoBehaviour {
    
    [SerializeField]
    private Transform _target;
    
    /// <summary>
    /// Setting the target snaps the camera at once through Initialize.
    /// </summary>
    public Transform target {
        get { return _target; }
        set {
            _target = value;
            Initialize();
        }
    }

    public float minDistance = 3;
    public float maxDistance = 8;
    public float distance = 5;
    public float xSpeed = 125;
    public float ySpeed = 50;

    /// <summary>
    /// The x components bound yaw and the y components bound pitch, in degrees; left at zero they
    /// pin that angle to 0.
    /// </summary>
    public Vector2 minLimit;
    public Vector2 maxLimit;

    private Vector3 startPosition = Vector3.zero;
    private Vector3 previousPosition = Vector3.zero;
    private Vector3 currentPosition = Vector3.zero;
    /// <summary>
    /// delta is the last frame's pointer movement in pixels and doubles as Swipe's velocity, so
    /// zeroing it ends a running Swipe at its next check. prevDelta carries a swipe that was cut
    /// short into the next flick.
    /// </summary>
    private Vector3 delta = Vector3.zero;
    private Vector3 prevDelta = Vector3.zero;

    private float x;
    private float y;

    private float previousDistance;
    private float currentDistance;
    /// <summary>
    /// Change in pinch gap in pixels; it is positive when the fingers close, which adds distance at
    /// 0.003 units per pixel.
    /// </summary>
    private float deltaDistance;

    /// <summary>
    /// Set to false when a two-finger touch begins, so the finger left behind does not turn the
    /// camera until a new touch begins.
    /// </summary>
    private bool isLookingAround;
    private bool isHolding;

    private Transform t;

    private RaycastHit hit;

    /// <summary>
    /// Raised with the transform hit by a tap or click ray of up to 1000 units.
    /// </summary>
    public static event Action<Transform> clickAction;

    public static void OnClickAction(Transform t)
    {
        if (clickAction != null)
            clickAction(t);
    }

    /// <summary>
    /// Wraps once by 360 and then clamps: with limits -30 and 80, 370 becomes 10, and -400 becomes
    /// -40 and then -30.
    /// </summary>
    private static float ClampAngle(float angle, float min, float max)
    {
        if (angle < -360)
            angle += 360;
        if (angle > 360)
            angle -= 360;
        return Mathf.Clamp(angle, min, max);
    }

    private void Awake()
    {
        t = transform;
    }

    private void Start()
    {
        if (target)
            Initialize();
    }

    private void LateUpdate()
    {
        if (target)
        {
            if (Application.isEditor)
            {
                // In the editor a click raycasts on every release, however far the mouse moved.
                if (Input.GetMouseButtonUp(0))
                {
                    Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                    hit = new RaycastHit();
                    if (Physics.Raycast(ray, out hit, 1000))
                        OnClickAction(hit.transform);
                }
                LookAroundWithMouse();
            }
            else
            {
                if (Input.touchCount == 1)
                {
                    Touch touch = Input.GetTouch(0);
                    if (touch.phase == TouchPhase.Began)
                    {
                        // A new touch zeroes delta, which stops any running Swipe, after keeping
                        // it in prevDelta so a follow-up flick can add to it.
                        startPosition = previousPosition = currentPosition = Input.touches[0].position;
                        prevDelta = delta;
                        delta = Vector3.zero;
                        isLookingAround = true;
                    }
                    else if (touch.phase == TouchPhase.Moved)
                    {
                        if (isLookingAround)
                            LookAround();
                    }
                    else if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
                    {
                        isLookingAround = false;
                        // Only the final frame's movement counts, so a slow drag that ends at rest
                        // is not a flick.
                        delta = currentPosition - previousPosition;

                        if (delta.magnitude > 10)
                        {
                            // A flick against the kept momentum's x direction discards that
                            // momentum instead of fighting it.
                            if (delta.x > 0 && prevDelta.x < 0)
                                prevDelta = Vector3.zero;
                            else if (delta.x < 0 && prevDelta.x > 0)
                                prevDelta = Vector3.zero;

                            // Caps carried momentum at a size of 1000 in its own direction, so the
                            // push is bounded.
                            if (prevDelta.magnitude >= 1000)
                                prevDelta = prevDelta.normalized * 1000;

                            StartCoroutine(Swipe());
                        }
                        else
                        {
                            Vector3 distance = currentPosition - startPosition;
                            // A tap must end under 5 pixels from where it began; a release that is
                            // slow at the end but travelled farther does nothing.
                            if (distance.magnitude < 5)
                            {
                                Ray ray = Camera.main.ScreenPointToRay(Input.touches[0].position);
                                hit = new RaycastHit();

                                if (Physics.Raycast(ray, out hit, 1000))
                                    OnClickAction(hit.transform);
                            }
                        }
                    }
                }
                else if (Input.touchCount == 2)
                {
                    // Two fingers cancel any Swipe by zeroing its velocity.
                    delta = Vector3.zero;
                    Touch t0 = Input.GetTouch(0), t1 = Input.GetTouch(1);
                    if (t0.phase == TouchPhase.Began || t1.phase == TouchPhase.Began)
                    {
                        isLookingAround = false;
                        currentDistance = Vector3.Distance(t0.position, t1.position);
                        deltaDistance = 0;
                    }
                    else if (t0.phase == TouchPhase.Moved || t1.phase == TouchPhase.Moved)
                    {
                        previousDistance = currentDistance;
                        currentDistance = Vector3.Distance(t0.position, t1.position);
                        // Example: fingers going from 300 to 200 pixels apart give 100, which Zoom
                        // turns into 0.3 more distance.
                        deltaDistance = previousDistance - currentDistance;
                        Zoom();
                    }
                    else if (t0.phase == TouchPhase.Ended || t0.phase == TouchPhase.Canceled || t1.phase == TouchPhase.Ended || t1.phase == TouchPhase.Canceled)
                    {
                        deltaDistance = 0;
                        delta = Vector3.zero;

                        // Re-anchors the drag positions on the first touch so no stale movement is
                        // measured later.
                        startPosition = currentPosition = previousPosition = Input.touches[0].position;
                    }
                }
            }
        }
    }

    private void Initialize()
    {
        // Starts from the camera's current angles, yaw from euler y and pitch from euler x, both
        // in [0, 360) as Unity reports them before ClampAngle.
        var angles = t.eulerAngles;
        x = angles.y;
        y = angles.x;

        // Applies and then consumes any pending pinch change.
        distance = Mathf.Clamp(distance + deltaDistance * 0.003f, minDistance, maxDistance);

        x = ClampAngle(x, minLimit.x, maxLimit.x);
        y = ClampAngle(y, minLimit.y, maxLimit.y);
        Quaternion rotation = Quaternion.Euler(y, x, 0);
        t.rotation = rotation;
        Vector3 position = rotation * new Vector3(0.0f, 0.0f, -distance) + target.position;
        t.position = position;

        deltaDistance = 0;
    }

    private void LookAroundWithMouse() {
        if (Input.GetMouseButtonDown(0))
        {
            isHolding = true;
            startPosition = previousPosition = currentPosition = Input.mousePosition;
            prevDelta = delta;
            delta = Vector3.zero;
        }

        if (Input.GetMouseButtonUp(0))
        {
            isHolding = false;
            // This is the last held frame's movement, because the hold block below does not run on
            // the release frame.
            delta = currentPosition - previousPosition;

            if (delta.magnitude > 10)
            {
                if (delta.x > 0 && prevDelta.x < 0)
                    prevDelta = Vector3.zero;
                else if (delta.x < 0 && prevDelta.x > 0)
                    prevDelta = Vector3.zero;

                if (prevDelta.magnitude >= 1000)
                    prevDelta = prevDelta.normalized * 1000;
                StartCoroutine(Swipe());
            }
        }
        
        if (isHolding)
        {
            previousPosition = currentPosition;
            currentPosition = Input.mousePosition;
            delta = currentPosition - previousPosition;
            
            // 0.1 degree per pixel: a 20-pixel drag to the right adds 2 degrees of yaw, and
            // dragging up lowers pitch.
            x += delta.x * 0.1f;
            y -= delta.y * 0.1f;

            distance = Mathf.Clamp(distance + deltaDistance * 0.003f, minDistance, maxDistance);

            x = ClampAngle(x, minLimit.x, maxLimit.x);
            y = ClampAngle(y, minLimit.y, maxLimit.y);
            Quaternion rotation = Quaternion.Euler(y, x, 0);
            t.rotation = rotation;
            Vector3 position = rotation * new Vector3(0.0f, 0.0f, -distance) + target.position;
            t.position = position;

            deltaDistance = 0;
        }
    }

    private void LookAround()
    {
        previousPosition = currentPosition;
        currentPosition = Input.touches[0].position;
        delta = currentPosition - previousPosition;
        x += delta.x * 0.1f;
        y -= delta.y * 0.1f;

        // Touch dragging only re-clamps distance; pinch changes go through Zoom.
        distance = Mathf.Clamp(distance, minDistance, maxDistance);

        x = ClampAngle(x, minLimit.x, maxLimit.x);
        y = ClampAngle(y, minLimit.y, maxLimit.y);
        Quaternion rotation = Quaternion.Euler(y, x, 0);
        t.rotation = rotation;
        Vector3 position = rotation * new Vector3(0.0f, 0.0f, -distance) + target.position;
        t.position = position;
    }

    private void Zoom()
    {
        distance = Mathf.Clamp(distance + deltaDistance * 0.003f, minDistance, maxDistance);

        x = ClampAngle(x, minLimit.x, maxLimit.x);
        y = ClampAngle(y, minLimit.y, maxLimit.y);
        Quaternion rotation = Quaternion.Euler(y, x, 0);
        t.rotation = rotation;
        Vector3 position = rotation * new Vector3(0.0f, 0.0f, -distance) + target.position;
        t.position = position;

        deltaDistance = 0;
    }

    private IEnumerator Swipe()
    {
        // Adds momentum carried from a swipe that was cut short.
        delta += prevDelta;

        while (delta.x != 0 || delta.y != 0)
        {
            // delta counts as degrees per second here, against 0.1 degree per pixel while
            // dragging.
            x += delta.x * Time.deltaTime;
            y -= delta.y * Time.deltaTime;

            x = ClampAngle(x, minLimit.x, maxLimit.x);
            y = ClampAngle(y, minLimit.y, maxLimit.y);
            Quaternion rotation = Quaternion.Euler(y, x, 0);
            t.rotation = rotation;
            Vector3 position = rotation * new Vector3(0.0f, 0.0f, -distance) + target.position;
            t.position = position;

            // Decays 5% per frame: a start of 50 falls under 0.1 after 122 frames, and prevDelta
            // is then cleared so no momentum carries over.
            delta = delta - (delta * 0.05f);
            // Stops once x and y are both within 0.1 of zero.
            if (delta.x <= 0 && delta.x > -0.1f && delta.y > -0.1f && delta.y < 0.1f)
            {
                prevDelta = Vector3.zero;
                break;
            }
            else if (delta.x > 0 && delta.x < 0.1f && delta.y > -0.1f && delta.y < 0.1f)
            {
                prevDelta = Vector3.zero;
                break;
            }
            // Resumes after LateUpdate, so touch handling that zeroes delta in this frame ends the
            // loop at its next check.
            yield return new WaitForEndOfFrame();
        }
    }
}
