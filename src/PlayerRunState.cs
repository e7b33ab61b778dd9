/*
 * Sub-state for moving on input. Each frame it picks a speed tier, turns the input into a flat
 * camera-relative direction, writes horizontal movement and applies gravity. It returns to Idle
 * when movement stops.
 */
using UnityEngine;

public class PlayerRunState : PlayerBaseState
{
    private Vector3 _currentDirection;
    private Vector3 _skewedInput;
    private float _speedToApply;

    public override string StateName => "Run";

    public PlayerRunState(PlayerStateMachine currentContext, PlayerStateFactory playerStateFactory)
            : base(currentContext, playerStateFactory)
    {
        _stateEntered = false;
    }

    public override void EnterState()
    {
        AllowSwitch = false;
        _stateEntered = true;
        _speedToApply = _ctx.WalkSpeed;
    }

    public override void UpdateState()
    {
        
        base.UpdateState();
        CheckSwitchState();
        CheckSpeed();
        SkewInput();
        HandleMovement();
        HandleGravity();
    }

    public override void ExitState()
    {

    }

    public override void CheckSwitchState()
    {
        // The rest of UpdateState still runs after this switch, so Run writes this frame's
        // movement. Idle first acts on the next frame.
        if (!_ctx.IsMovementPressed)
        {
            SwitchStates(_factory.Idle());
        }
    }

    public override void InitializeSubState()
    {

    }

    /// <summary>
    /// This reads _currentDirection from the previous frame, because SkewInput runs after it; on
    /// the first update that value is zero, which gives walk speed. Example: without sprint, an
    /// input length of 0.8 gives RunSpeed, and 0.4 gives WalkSpeed with IsWalking true.
    /// </summary>
    private void CheckSpeed()
    {
        // Sprint takes priority over input length and gives SprintSpeed even for a slight tilt.
        if (_ctx.IsSprintPressed)
        {
            _speedToApply = _ctx.SprintSpeed;
            _ctx.IsWalking = false;
        }
        else if (!_ctx.IsSprintPressed && _currentDirection.magnitude > 0.5f)
        {
            _speedToApply = _ctx.RunSpeed;
            _ctx.IsWalking = false;
        }
        else
        {
            _speedToApply = _ctx.WalkSpeed;
            _ctx.IsWalking = true;
        }
    }

    private void SkewInput()
    {
        _currentDirection = new Vector3(_ctx.CurrentMovementInput.x, 0.0f, _ctx.CurrentMovementInput.y);
        var skewMatrix = Matrix4x4.Rotate(Quaternion.Euler(_ctx.CameraTransform.eulerAngles));
        _skewedInput = skewMatrix.MultiplyPoint3x4(_currentDirection);
    }

    private void HandleMovement()
    {

        Vector3 temp = new Vector3(_skewedInput.x, 0.0f, _skewedInput.z);
        // Normalizing discards the input length, so only the tier chosen in CheckSpeed sets the
        // speed.
        temp.Normalize();
        var skewedInput = temp * _speedToApply;
        _ctx.MovementToApply.x = skewedInput.x;
        _ctx.MovementToApply.z = skewedInput.z;
    }
}
