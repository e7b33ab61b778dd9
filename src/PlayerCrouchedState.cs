/*
 * Crouched state. Entering lowers and shortens the CharacterController and sets the crouched
 * animation. Each update checks for a switch, then moves the player at CrouchedSpeed relative to
 * the camera and applies gravity. The only way out is the crawl toggle.
 */
using UnityEngine;

public class PlayerCrouchedState : PlayerBaseState 
{
    private Vector3 _currentDirection;
    private Vector3 _skewedInput;

    public override string StateName => "Crouched";

    public PlayerCrouchedState(PlayerStateMachine currentContext, PlayerStateFactory playerStateFactory)
        : base(currentContext, playerStateFactory)
    {
        _stateEntered = false;
    }

    public override void EnterState()
    {
        AllowSwitch = false;
        ChangeCC(_ctx.CC, new Vector3(0.0f, -0.55f, 0.2f), 0.25f, 1.0f);
        _ctx.PlayerAnimator.SetBool(_ctx.IsCrouchedHash, true);
        _stateEntered = true;
    }

    public override void UpdateState()
    {
        base.UpdateState();
        CheckSwitchState();
        SkewInput();
        HandleMovement();
        HandleGravity();
    }

    public override void ExitState()
    {
        _ctx.PlayerAnimator.SetBool(_ctx.IsCrouchedHash, false);
        _stateEntered = false;
    }

    public override void CheckSwitchState()
    {
        // Unlike the crawl check, this ignores AllowSwitch. A crawl toggle that is already on
        // moves to crawl on this state's first update.
        if(_ctx.IsCrawlToggled) SwitchStates(_factory.Crawl());
    }

    public override void InitializeSubState()
    {

    }

    private void SkewInput()
    {
        _currentDirection = new Vector3(_ctx.CurrentMovementInput.x, 0.0f, _ctx.CurrentMovementInput.y);
        var skewMatrix = Matrix4x4.Rotate(Quaternion.Euler(_ctx.CameraTransform.eulerAngles));
        _skewedInput = skewMatrix.MultiplyPoint3x4(_currentDirection);
    }

    private void HandleMovement()
    {

        // The flattened direction is normalized, so stick tilt changes only the direction, never
        // the speed.
        Vector3 temp = new Vector3(_skewedInput.x, 0.0f, _skewedInput.z);
        temp.Normalize();
        var skewedInput = temp * _ctx.CrouchedSpeed;
        _ctx.MovementToApply.x = skewedInput.x;
        _ctx.MovementToApply.z = skewedInput.z;
    }
}
