using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.InputSystem;

/// <summary>
/// Reads input and turns in Update, then moves in FixedUpdate. Needs a CharacterController on the
/// same object, fetched in Awake.
/// </summary>
public class PlayerMovement : MonoBehaviour
{
    /// <summary>
    /// Units per second at full input, scaled by input magnitude, so a half-tilted stick gives half
    /// speed.
    /// </summary>
    public float speed;
    /// <summary>
    /// Degrees per second given to RotateTowards; 360 turns a full circle in one second.
    /// </summary>
    public float rotationSpeed;

    /// <summary>
    /// Static, so one flag pauses every player instance. Only Update checks it; while it is set the
    /// input is cleared, so FixedUpdate applies gravity alone.
    /// </summary>
    public static bool inConversation;
    private CharacterController cc;
    /// <summary>
    /// Added after the slope adjustment, so gravity is never rotated onto the slope normal.
    /// </summary>
    private float ySpeed;
    private float originalStepOffset;
    private Vector3 _input;
    /// <summary>
    /// Rotated by the full camera rotation, pitch included, so it can carry a y part. FixedUpdate
    /// drops y and renormalizes, e.g. (0.7, -0.7, 0) becomes (1, 0, 0).
    /// </summary>
    private Vector3 skewedInput;
    /// <summary>
    /// Written in FixedUpdate and read in LookRotate, so facing follows the previous physics step's
    /// direction.
    /// </summary>
    private Vector3 direction;
    [SerializeField]
    private InputActionReference movementInput;
    [SerializeField]
    private Transform cameraTransform;

    private void Awake()
    {
        // We are not in conversation, so this should be false.
        inConversation = false;

        // Set the character controller to the player.
        cc = GetComponent<CharacterController>();

        // Set the origin step offset of the cc (y) to the original step offset.
        originalStepOffset = cc.stepOffset;
    }

    private void Update()
    {
        // If we aren't talking ...
        if (inConversation == false)
        {
            // We want to get and skew input.
            GetAndSkewInput();

            // And rotate.
            LookRotate();
        }
        else
        {
            _input = Vector3.zero;
        }
    }

    // We are getting the physics so we are going to use FixedUpdate.
    private void FixedUpdate()
    {
        // Player direction is our skewed input on the XZ axis.
        direction = new Vector3(skewedInput.x, 0, skewedInput.z);

        // We want to normalize it so we don't go faster diagonally.
        direction.Normalize();

        // On the ground the fall starts again from rest.
        if (cc.isGrounded)
        {
            ySpeed = 0;
        }

        // Make it so we don't just float on downward slopes
        ySpeed += Physics.gravity.y * Time.deltaTime;
        // Player velocity is the components of our direction, input, and speed.
        Vector3 velocity = direction * _input.magnitude * speed;

        // And adjust our velocity to the slope using the function created below.
        velocity = AdjustVelocityToSlope(velocity);
        
        //Make our char go down the slopes
        velocity.y += ySpeed;

        // Using the character contoller to move...
        cc.Move(velocity * Time.deltaTime);
    }
    
    // Handling slopes in the world.
    private Vector3 AdjustVelocityToSlope(Vector3 velocity)
    {
        // We create a ray that points down from the player's transform.
        var ray = new Ray(transform.position, Vector3.down);
        
        // If our ray hits slope short distance...
        if (Physics.Raycast(ray, out var hitInfo, 0.2f))
        {
            // We are adjust our velocity to line up with the slope.
            var slopeRotation = Quaternion.FromToRotation(Vector3.up, hitInfo.normal);

            // Store our adjusted velocity
            var adjustedVelocity = slopeRotation * velocity;

            // If we are moving down the slope...
            if (adjustedVelocity.y < 0)
            {
                // Return our adjusted velocity.
                return adjustedVelocity;
            }
        }
        
        // Else, don't change the velocity.
        return velocity;
    }

    // Getting and skewing the raw input.
    private void GetAndSkewInput()
    {
        // Our raw input value equals our ccontrols x and z axis.
        _input = new Vector3(movementInput.action.ReadValue<Vector2>().x, 0f,
            movementInput.action.ReadValue<Vector2>().y);

        // Here we are creating a new matrix4x4 and passing it values from the camera rotation.
        var matrix = Matrix4x4.Rotate(Quaternion.Euler(cameraTransform.eulerAngles));

        // Then we will skew our input on the XZ axis based on the values from the matrix.
        skewedInput = matrix.MultiplyPoint3x4(_input);
    }

    /// <summary>
    /// Skipped on zero direction, so the player keeps its last facing when idle instead of
    /// snapping.
    /// </summary>
    private void LookRotate()
    {
        // If we have a direction of input...
        if (direction != Vector3.zero)
        {
            // Store the rotation as we rotate to look that way from input.
            var targetRotation = Quaternion.LookRotation(direction, Vector3.up);

            // Transform the rotation to the target rotation.
            transform.rotation = Quaternion.RotateTowards(transform.rotation, targetRotation,
                rotationSpeed * Time.deltaTime);
        }
    }
}
