using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Orbits the camera around cameraTarget at the distance measured in Start, turning by the camera
/// input's x value and tilting by its y value.
/// </summary>
public class ThirdPersonCamera : MonoBehaviour
{
    [SerializeField] private Transform cameraTarget;
    [SerializeField] private float rotationSpeed = 5;
    [SerializeField] private float tiltSpeed = 2;
    [SerializeField] private float minTiltAngle = -30;
    [SerializeField] private float maxTiltAngle = 60;

    [SerializeField] private InputActionReference cameraInput;

    private float currentAngle;
    private Vector2 currentRotationInput;

    private bool isCameraInput;

    private float currentDistance;

    private float xAngle;
    private float yAngleInput;

    private void Awake()
    {
        // set up input event handlers
        cameraInput.action.started += OnCameraInput;
        cameraInput.action.performed += OnCameraInput;
        cameraInput.action.canceled += OnCameraInput;
    }

    private void OnDestroy()
    {
        cameraInput.action.started -= OnCameraInput;
        cameraInput.action.performed -= OnCameraInput;
        cameraInput.action.canceled -= OnCameraInput;
    }

    private void Start()
    {
        // initialize camera distance and vertical angle
        currentDistance = Vector3.Distance(cameraTarget.position, gameObject.transform.position);

        // get the angle values based on current lookat of Camera
        Vector3 angles = transform.eulerAngles;
        xAngle = angles.y;
        // The starting tilt, which camera input then raises or lowers.
        yAngleInput = angles.x;

    }

    private void LateUpdate()
    {
        // use late update to override position after all game objects have updated
        xAngle += currentRotationInput.x * rotationSpeed;
        yAngleInput = ClampAngle(yAngleInput + currentRotationInput.y * tiltSpeed, minTiltAngle, maxTiltAngle);
        Quaternion rotation = Quaternion.Euler(yAngleInput, xAngle, 0); // Vector3 -> (eulerAngle, xAngle, 0)

        Vector3 pos = cameraTarget.position - rotation * Vector3.forward * currentDistance;

        // apply changes to the transform
        transform.rotation = rotation;
        transform.position = pos;
    }

    private float ClampAngle(float angle, float min, float max)
    {
        // Wraps by at most one turn, for example -400 becomes -40 before clamping.
        if (angle < -360)
        {
            angle += 360;
        }
        if (angle > 360)
        {
            angle -= 360;
        }

        return Mathf.Clamp(angle, min, max);
    }

    void OnCameraInput(InputAction.CallbackContext ctx)
    {
        currentRotationInput = ctx.ReadValue<Vector2>();
        isCameraInput = currentRotationInput.x != 0f || currentRotationInput.y != 0f;
    }

    private void OnDrawGizmos()
    {
        // circle variables
        float circleDrawingAngle = 0.0f;
        int circleSegments = 32;
        // 32 segments cover 2π radians; the loops run 33 times so the final segment closes the
        // circle.
        float angleIncrement = 2 * Mathf.PI / circleSegments; // PI = 180 degrees

        var oldPosition = cameraTarget.position + new Vector3(0,Vector3.Distance(cameraTarget.position, gameObject.transform.position),0);
        Gizmos.color = Color.green;

        // draw yz plane - fixed x, sin/cos for yz

        for (int i = 0; i <= circleSegments; i++)
        {
            float y = cameraTarget.position.y + Mathf.Cos(circleDrawingAngle) * Vector3.Distance(cameraTarget.position, gameObject.transform.position);
            float z = cameraTarget.position.z + Mathf.Sin(circleDrawingAngle) * Vector3.Distance(cameraTarget.position, gameObject.transform.position);
            var newPosition = new Vector3(cameraTarget.position.x, y, z);
            Gizmos.DrawLine(oldPosition, newPosition);
            oldPosition = newPosition;
            circleDrawingAngle += angleIncrement;
        }

        // draw xz plane - fixed y, sin/cos for xz
        oldPosition = cameraTarget.position + new Vector3( Vector3.Distance(cameraTarget.position, gameObject.transform.position),0, 0);

        for (int i = 0; i <= circleSegments; i++)
        {
            float x = cameraTarget.position.x + Mathf.Cos(circleDrawingAngle) * Vector3.Distance(cameraTarget.position, gameObject.transform.position);
            float z = cameraTarget.position.z + Mathf.Sin(circleDrawingAngle) * Vector3.Distance(cameraTarget.position, gameObject.transform.position);
            var newPosition = new Vector3(x, cameraTarget.position.y, z);
            Gizmos.DrawLine(oldPosition, newPosition);
            oldPosition = newPosition;
            circleDrawingAngle += angleIncrement;
        }

    }

}
