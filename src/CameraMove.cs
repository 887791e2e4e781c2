/*
 * Runs a strategy-game camera: each frame Update either glides it toward a requested point or,
 * while moveCam is true, lets the player pan by dragging, zoom with the scroll wheel and orbit
 * with the arrow keys or on-screen icons. Other scripts steer it through the static fields,
 * setting target and moveTarget to start a glide or clearing moveCam to lock free movement. The
 * glide clears moveCam, and camDisable then makes dragging wait for a mouse release once movement
 * is allowed again. Orbiting turns around center, the last point on a "level" collider hit
 * straight ahead by GetCenter.
 */
using UnityEngine;
using System.Linq;

public class CameraMove : MonoBehaviour
{
    /// <summary>
    /// Lets ZoomCam keep working while moveCam is false; with moveCam true, zoom runs regardless.
    /// </summary>
    public static bool zoomCam = false;
    
    /// <summary>
    /// Set on every frame that moveCam is false, so that when control returns MoveCam first waits
    /// for a mouse-button release before dragging.
    /// </summary>
    bool camDisable = false;
    public static bool moveCam = true;
    bool drag = false;
    /// <summary>
    /// Mouse positions go into x and z rather than x and y, so their difference is already a
    /// horizontal offset on the ground plane.
    /// </summary>
    Vector3 lastPos = new Vector3();
    Vector3 newPos = new Vector3();
    public Vector3 velocity = Vector3.zero;

    public Texture2D rotaR;
    public Texture2D rotaL;
    
    public float zoomMin = 0;
    public float zoomMax = 0;

    public Vector3 center;

    /// <summary>
    /// World point the glide heads for; it is read only in its x and z.
    /// </summary>
    public static Vector3 target;
    public static bool moveTarget = false;
    public static bool arrow = false;
    public float smoothTime;
    public Vector3 startP;
    /// <summary>
    /// False means a glide requested through moveTarget has not been set up yet; true means
    /// MoveTarget is running it.
    /// </summary>
    public bool smoothValue = false;
    public bool showRotate = true;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        if (moveTarget == true)
        {
            // Set-up runs once per glide: it resets the damping, records the start point and locks
            // free movement until MoveTarget finishes.
            if (smoothValue == false)
            {
                smoothTime = 0.5f;
                velocity = Vector3.zero;
                
                // A point ahead of the camera, flattened to its own height, gives a yaw-only
                // rotation, so pitch never tilts the offset below.
                Vector3 cF = transform.position + (transform.rotation * Vector3.forward) * 10;
                cF.y = transform.position.y;
                Quaternion rotation = Quaternion.LookRotation(cF - transform.position);

                if (arrow == false)
                {
                    // Without arrow, the target is pushed 3 units along the flat forward direction
                    // plus 1 along world z.
                    target += new Vector3(0, 0, 1) + (rotation * Vector3.forward)*3;
                }
                startP = center;
                smoothValue = true;
                moveCam = false;
            }
            else
            {
                MoveTarget();
            }
        }

        if (moveCam == true)
        {
            GetCenter();
            MoveCam();
            ZoomCam();
            showRotate = true;
            RotateCam();
        }
        else
        {
            if(zoomCam == true)
                ZoomCam();
            // Makes the next MoveCam call wait for a release, so a click made while movement was
            // locked cannot start a drag.
            camDisable = true;
            showRotate = false;
        }
    }

    void GetCenter()
    {
        // Keeps the last "level" hit in the array; with no such hit, center keeps its previous
        // value.
        RaycastHit[] hits = Physics.RaycastAll(transform.position, transform.forward);

        for (int i = 0; i < hits.Length; i++)
        {
            if (hits[i].collider.tag == "level")
            {
                center = hits[i].point;
            }
        }
    }

    void MoveTarget()
    {
        // Vector2 arguments widen to Vector3 with z = 0, so this is the ground-plane distance, and
        // the glide ends within 0.1 units.
        if(Vector3.Distance(new Vector2(startP.x,startP.z), new Vector2(target.x, target.z)) > 0.1f)
        {
            startP.x = Mathf.SmoothDamp(startP.x, target.x, ref velocity.x, smoothTime);
            startP.z = Mathf.SmoothDamp(startP.z, target.z, ref velocity.z, smoothTime);

            // startP is only a damping tracker; the camera itself moves by the damped velocity, so
            // it travels roughly the same path as startP.
            transform.position += new Vector3(velocity.x, 0, velocity.z) * Time.deltaTime;

        }
        else
        {
            smoothValue = false;
            moveTarget = false;
        }

    }

    void MoveCam()
    {
        if (camDisable == true)
        {
            if( Input.GetMouseButtonUp(0))
            {
                camDisable = false;
                // Starting both points at the current mouse makes the first drag delta zero.
                lastPos.x = GlobalInformation.mousePosition.x;
                lastPos.z = GlobalInformation.mousePosition.y;
                newPos.x = GlobalInformation.mousePosition.x;
                newPos.z = GlobalInformation.mousePosition.y;
                drag = false;
            }
        }
        else
        {
            if (Input.GetMouseButtonDown(0))
            {
                lastPos.x = GlobalInformation.mousePosition.x;
                lastPos.z = GlobalInformation.mousePosition.y;
                drag = true;
            }

            if (drag == true)
            {
                newPos.x = GlobalInformation.mousePosition.x;
                newPos.z = GlobalInformation.mousePosition.y;

                Vector3 cF = transform.position + (transform.rotation * Vector3.forward) * 10;
                cF.y = transform.position.y;
                Quaternion rotation = Quaternion.LookRotation(cF - transform.position);

                // The delta is in screen fractions, scaled by 20 and turned to the camera's yaw;
                // dragging 0.1 of the screen to the right moves the camera 2 units to its own
                // left, so the ground seems to follow the cursor.
                transform.position += rotation * (lastPos - newPos) * 20;

                lastPos = newPos;
            }
        if (Input.GetMouseButtonUp(0))
        {
            drag = false;
        }

        }

    }

    void ZoomCam()
    {
        // Only the sign of the scroll is used, so each scrolling frame moves Camera.main exactly 1
        // unit along its view, whatever the wheel speed.
        float scroll = Input.GetAxis("Mouse ScrollWheel") != 0 ? Mathf.Sign(Input.GetAxis("Mouse ScrollWheel")) : 0;
        
        Vector3 cameraPos = Camera.main.transform.position;
        Quaternion cameraRot = Camera.main.transform.rotation;

        cameraPos += cameraRot * (Vector3.forward * scroll);

        Camera.main.transform.position = cameraPos;
    }

    void RotateCam()
    {
        if (Input.GetKey(KeyCode.RightArrow))
        {
            // 50 degrees a second around world up through center; right turns negatively, left
            // positively.
            transform.RotateAround(center, Vector3.up, -50 * Time.deltaTime);
        }

        if (Input.GetKey(KeyCode.LeftArrow))
        {
            transform.RotateAround(center, Vector3.up, 50 * Time.deltaTime);
        }
    }

    void OnGUI()
    {
        if (showRotate == true)
        {
            GUI.Label(new Rect(20, 20, 64, 64), rotaL);
            GUI.Label(new Rect(GlobalInformation.sw - 20 - 64, 20, 64, 64), rotaR);

            // OnGUI runs several times a frame; the rotation is applied in the repaint pass only.
            if (Input.GetMouseButton(0) && Event.current.type == EventType.Repaint)
            {
                // GUI rects measure y from the top, so the normalised mouse y is flipped before
                // testing the right icon, which sits 84 pixels in from the right edge.
                if (new Rect(GlobalInformation.sw - 20 - 64, 20, 64, 64).Contains(new Vector2(GlobalInformation.mousePosition.x*GlobalInformation.sw, (1-GlobalInformation.mousePosition.y)*GlobalInformation.sh)))
                {
                    transform.RotateAround(center, Vector3.up, -50 * Time.deltaTime);
                }
                else if (new Rect(20, 20, 64, 64).Contains(new Vector2(GlobalInformation.mousePosition.x * GlobalInformation.sw, (1 - GlobalInformation.mousePosition.y) * GlobalInformation.sh)))
                {
                    transform.RotateAround(center, Vector3.up, 50 * Time.deltaTime);
                }
            }
        }

    }

}
