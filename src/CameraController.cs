/*
 * Recenters a Cinemachine FreeLook camera vertically after a spell without player input. Movement
 * and camera-look callbacks record whether either stick is held and restart a countdown, and
 * Update runs that countdown only while both are idle. When the countdown expires with the Y axis
 * below 1, the input provider is switched off and a constant axis input is written in its place.
 * Once the axis reaches 1, the provider is switched back on.
 */
using UnityEngine;
using Cinemachine;
using UnityEngine.InputSystem;

public class CameraController : MonoBehaviour
{
    /// <summary>
    /// Seconds of idle input before recentering starts; each input callback restarts the countdown
    /// from this value.
    /// </summary>
    [SerializeField] private float _inputTimeOut = 3.0f;
    [SerializeField] private float _pullOutTime = 0.02f;
    /// <summary>
    /// Starts at zero, so with no input at all the recentering begins on the first frame.
    /// </summary>
    private float _timer;
    private bool _isMovementPressed;
    private bool _isCameraPressed;

    public InputActionReference CameraInputReference;
    public InputActionReference MovementInputReference;

    private CinemachineFreeLook _cameraFreeLook;
    private CinemachineInputProvider _cameraInputProvider;

    private void Awake()
    {
        // Both components must be on this GameObject, or Update and the callbacks throw.
        _cameraFreeLook = gameObject.GetComponent<CinemachineFreeLook>();
        _cameraInputProvider = gameObject.GetComponent<CinemachineInputProvider>();

        MovementInputReference.action.started += OnMovementInput;
        MovementInputReference.action.canceled += OnMovementInput;
        MovementInputReference.action.performed += OnMovementInput;

        CameraInputReference.action.started += OnCameraInput;
        CameraInputReference.action.canceled += OnCameraInput;
        CameraInputReference.action.performed += OnCameraInput;
    }

    private void OnDestroy()
    {
        MovementInputReference.action.started -= OnMovementInput;
        MovementInputReference.action.canceled -= OnMovementInput;
        MovementInputReference.action.performed -= OnMovementInput;

        CameraInputReference.action.started -= OnCameraInput;
        CameraInputReference.action.canceled -= OnCameraInput;
        CameraInputReference.action.performed -= OnCameraInput;
    }

    private void Update()
    {
        // R&D Reference: Smooth return PlayerView, Official Cinemachine
        // Third Person Camera Add-on
        // https://forum.unity.com/threads/third-person-camera-add-on.881500/
        // Reduce Cinemachine's Input System - Official Cinemachine Workflow: 3D Third Person
        // https://docs.unity3d.com/Packages/com.unity.cinemachine@2.8/manual/CinemachineWorkflow3DThirdPerson.html

        // automatically pull out the axis center of cameraFreeLook
        if (!_isMovementPressed && !_isCameraPressed)
        {
            _timer -= Time.deltaTime;

            // Disabling the provider keeps it from writing player input into the axis, so the
            // fixed value below holds until Value reaches 1.
            if (_timer <= 0f && _cameraFreeLook.m_YAxis.Value < 1f)
            {
                _cameraInputProvider.enabled = false;
                _cameraFreeLook.m_YAxis.m_InputAxisValue = 0.3f;
            }
            else if(_cameraFreeLook.m_YAxis.Value >= 1f)
            {
                _cameraInputProvider.enabled = true;
            }
        }
    }

    void OnMovementInput(InputAction.CallbackContext ctx)
    {
        var movement = ctx.ReadValue<Vector2>();
        _isMovementPressed = movement.x != 0f || movement.y != 0f;

        // reset _timer when moving
        _timer = _inputTimeOut;
        // Canceled also lands here, so releasing the stick restarts the full countdown: with the
        // default of 3 seconds, recentering begins 3 seconds after release.
        _cameraInputProvider.enabled = true;
    }
    void OnCameraInput(InputAction.CallbackContext ctx)
    {
        var camera = ctx.ReadValue<Vector2>();
        _isCameraPressed = camera.x != 0f || camera.y != 0f;

        // reset _timer when moving
        _timer = _inputTimeOut;
        _cameraInputProvider.enabled = true;
    }
}
