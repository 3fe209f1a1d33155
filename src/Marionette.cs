/*
 * Puppets a set of rigidbody body parts from this object, which acts as a moving control frame.
 * Start hangs each part from a kinematic anchor child through a spring joint whose maximum length
 * is the part's starting distance; the feet hang from a separate leg parent offset along X. Each
 * frame, Update reads one of two gamepads: the left stick tilts the frame, the right stick slides
 * it, and the triggers shorten the arm strings. The parts follow only through those springs, so
 * their motion lags and swings behind the frame.
 */
using UnityEngine;

public class Marionette : MonoBehaviour
{
    public enum Controller
    {
        One,
        Two
    };


    /// <summary>
    /// These values are copied into each joint at creation, so later edits do not reach existing
    /// joints.
    /// </summary>
    [SerializeField] float springForce = 1000;
    [SerializeField] float springDamping = 1;
    [SerializeField] float legOffset = 1;
    [SerializeField] float legWidth = 1;
    [SerializeField] float armWidth = 2;
    [SerializeField] float bodyOffset = -2;
    [SerializeField] float headOffset = 0.2f;
    public Controller controller;
    public Rigidbody head;
    public Rigidbody body;
    public Rigidbody leftHand;
    public Rigidbody rightHand;
    public Rigidbody leftFoot;
    public Rigidbody rightFoot;
    /// <summary>
    /// At full trigger an arm string targets 1 - 0.25 = 75% of its rest length.
    /// </summary>
    float armSensitivity = 0.25f;

    GameObject legParent;
    float rightArmDistance;
    SpringJoint rightArmSpring;
    float leftArmDistance;
    SpringJoint leftArmSpring;

    Vector3 startingLocation;
    Quaternion startingRotation;

    void Start()
    {
        legParent = new GameObject();
        // As a child of this object, the leg parent carries the foot anchors along with the frame.
        legParent.transform.parent = gameObject.transform;
        legParent.transform.localPosition = new Vector3(legOffset, 0, 0);

        // The world-space rest pose that Update steers back toward, plus stick offsets.
        startingLocation = transform.position;
        startingRotation = transform.rotation;



        // Two head strings at plus and minus headOffset along Z attach at mirrored points scaled
        // by 0.02; headOffset 0.2 gives anchors of (-0.004, 0, 0.004) and (0.004, 0, -0.004).
        SetUpMarionetteConnection(gameObject, head, new Vector3(0, 0, headOffset), new Vector3(-headOffset * 0.02f, 0, headOffset * 0.02f));
        SetUpMarionetteConnection(gameObject, head, new Vector3(0, 0, -headOffset), new Vector3(headOffset * 0.02f, 0, -headOffset * 0.02f));

        SetUpMarionetteConnection(gameObject, body, new Vector3(bodyOffset, 0, 0), new Vector3(0, 0, bodyOffset * 0.001f));

        leftArmSpring = SetUpMarionetteConnection(gameObject, leftHand, new Vector3(0, 0, armWidth));
        rightArmSpring = SetUpMarionetteConnection(gameObject, rightHand, new Vector3(0, 0, -armWidth));
        // Rest lengths are kept so trigger targets stay relative to the starting length rather
        // than the current, possibly shortened, one.
        leftArmDistance = leftArmSpring.maxDistance;
        rightArmDistance = rightArmSpring.maxDistance;

        SetUpMarionetteConnection(legParent, leftFoot, new Vector3(legWidth, 0, 0));
        SetUpMarionetteConnection(legParent, rightFoot, new Vector3(-legWidth, 0, 0));


    }


    void Update()
    {
        float rightTrigger = 0;
        float leftTrigger = 0;
        float rightStickY = 0;
        float rightStickX = 0;
        float leftStickX = 0;
        float leftStickY = 0;

        if (controller == Controller.One)
        {
            rightTrigger = Input.GetAxis("RightTrigger");
            leftTrigger = Input.GetAxis("LeftTrigger");

            rightStickY = Input.GetAxis("RightStickY");
            rightStickX = Input.GetAxis("RightStickX");


            leftStickX = Input.GetAxis("LeftStickX");
            leftStickY = Input.GetAxis("LeftStickY");
        }
        else if (controller == Controller.Two)
        {
            rightTrigger = Input.GetAxis("RightTrigger2");
            leftTrigger = Input.GetAxis("LeftTrigger2");

            rightStickY = Input.GetAxis("RightStickY2");
            rightStickX = Input.GetAxis("RightStickX2");


            leftStickX = Input.GetAxis("LeftStickX2");
            leftStickY = Input.GetAxis("LeftStickY2");


        }

        // Stick values are treated as radians: full deflection of 1 becomes about 57.3 degrees of
        // tilt about X for the left stick X axis and about Z for its Y axis.
        Quaternion rotation = Quaternion.Euler(new Vector3(leftStickX * Mathf.Rad2Deg, 0, leftStickY * Mathf.Rad2Deg));
        // The tilt is applied on top of the starting rotation, so centred sticks return the frame
        // to its rest orientation.
        rotation = startingRotation * rotation;

        // Example: rest length 2 and a full trigger give a target of 2 * (1 - 0.25) = 1.5,
        // approached at no more than 2 units per second.
        rightArmSpring.maxDistance = Mathf.MoveTowards(rightArmSpring.maxDistance, rightArmDistance * (1 - rightTrigger * armSensitivity), Time.deltaTime * 2);
        leftArmSpring.maxDistance = Mathf.MoveTowards(leftArmSpring.maxDistance, leftArmDistance * (1 - leftTrigger * armSensitivity), Time.deltaTime * 2);


        // Each frame covers a fraction deltaTime * 4 of the remaining angle, about 6.7% at 60 fps,
        // so the motion eases out.
        transform.rotation = Quaternion.Slerp(transform.rotation, rotation, Time.deltaTime * 4);

        // The right stick offsets world X and Y by up to 1 unit, approached at 2 units per second.
        transform.position = Vector3.MoveTowards(transform.position, startingLocation + new Vector3(rightStickX, rightStickY, 0), Time.deltaTime * 2);

    }

    private void OnDrawGizmos()
    {
        float alpha = 0.5f;
        float radius = 0.05f;

        Gizmos.color = new Color(1, 1, 1, alpha);
        // Spheres are drawn at anchor positions computed from the serialized values, so the layout
        // shows in the editor before Start runs.
        Gizmos.DrawSphere(gameObject.transform.TransformPoint(new Vector3(0, 0, headOffset)), radius * 1.5f);
        Gizmos.DrawSphere(gameObject.transform.TransformPoint(new Vector3(0, 0, -headOffset)), radius * 1.5f);


        Gizmos.color = new Color(0, 1, 0, alpha);
        Gizmos.DrawSphere(gameObject.transform.TransformPoint(new Vector3(bodyOffset, 0, 0)), radius);

        Gizmos.color = new Color(0, 0, 1, alpha);
        Gizmos.DrawSphere(gameObject.transform.TransformPoint(new Vector3(0, 0, -armWidth)), radius);
        Gizmos.DrawSphere(gameObject.transform.TransformPoint(new Vector3(0, 0, armWidth)), radius);

        Gizmos.color = new Color(1, 0, 0, alpha);
        // The foot anchors sit legWidth either side of the leg parent along X.
        Gizmos.DrawSphere(gameObject.transform.TransformPoint(new Vector3(legOffset - legWidth, 0, 0)), radius);
        Gizmos.DrawSphere(gameObject.transform.TransformPoint(new Vector3(legOffset + legWidth, 0, 0)), radius);

    }

    SpringJoint SetUpMarionetteConnection(GameObject parent, Rigidbody puppetJoint, Vector3 controlPositionOffset, Vector3? anchorOffset = null)
    {
        // A missing part gets no string, and the caller receives null.
        if (puppetJoint == null) return null;

        Vector3 connectedAnchor;
        // By default the string attaches a tiny lift above the part's origin, in the part's local
        // space.
        if (anchorOffset == null) { connectedAnchor = new Vector3(0, 0.0005f, 0); }
        else { connectedAnchor = (Vector3)anchorOffset; }

        var controlGameObject = new GameObject();
        controlGameObject.transform.parent = parent.transform;
        controlGameObject.transform.localPosition = controlPositionOffset;

        var controlRigidBody = controlGameObject.AddComponent<Rigidbody>();
        // The anchor moves only through its parent's transform; physics never pushes it.
        controlRigidBody.isKinematic = true;
        controlRigidBody.useGravity = false;

        // Using the starting distance as the maximum means the spring pulls only once the part
        // drifts farther than its starting distance, and minDistance 0 lets it come closer freely.
        var maxDistance = Vector3.Distance(controlGameObject.transform.position, puppetJoint.transform.position);


        SpringJoint springJoint = controlGameObject.AddComponent<SpringJoint>();
        springJoint.enablePreprocessing = false;

        // With auto-configuration off, the anchor given above is used as-is instead of being
        // recomputed from current positions.
        springJoint.autoConfigureConnectedAnchor = false;
        springJoint.connectedAnchor = connectedAnchor;

        springJoint.connectedBody = puppetJoint;
        springJoint.minDistance = 0;
        springJoint.maxDistance = maxDistance;
        springJoint.damper = springDamping;
        springJoint.spring = springForce;


        return springJoint;
    }
}
