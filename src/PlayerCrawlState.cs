/*
 * Crawling state. Entering enables the context's crawl collider, sets the crawl animation and
 * shrinks the CharacterController. Each update moves the player at CrawlSpeed relative to the
 * camera and applies gravity, and a crouch press after AllowSwitch turns on hands control to the
 * crouched state.
 */
using UnityEngine;

public class PlayerCrawlState : PlayerBaseState
{
    private Vector3 _currentDirection;
    private Vector3 _skewedInput;

    public override string StateName => "Crawl";

    public PlayerCrawlState(PlayerStateMachine currentContext, PlayerStateFactory playerStateFactory)
            : base(currentContext, playerStateFactory)
    {
        _stateEntered = false;
    }

    public override void EnterState()
    {
        AllowSwitch = false;
        _ctx.CrawlingCollider.enabled = true;
        _ctx.PlayerAnimator.SetBool(_ctx.IsCrawlingHash, true);
        ChangeCC(_ctx.CC, new Vector3(0.0f, -0.9f, 0.0f), .1f, .1f);
        _stateEntered = true;
    }

    public override void UpdateState()
    {
        base.UpdateState();
        // Switching does not return early, so in the frame a switch happens the crawl movement
        // below is still written.
        CheckSwitchState();
        SkewInput();
        HandleMovement();
        HandleGravity();
    }

    public override void ExitState()
    {
        _ctx.PlayerAnimator.SetBool(_ctx.IsCrawlingHash, false);
        _ctx.CrawlingCollider.enabled = false;
        _stateEntered = false;
    }

    public override void CheckSwitchState()
    {
        // AllowSwitch turns on only after crouch and jump have stayed released for the switch
        // timer. A crouch held on entry therefore cannot switch straight back.
        if (_ctx.IsCrouchPressed && AllowSwitch)
        {
            SwitchStates(_factory.Crouch());
        }
    }

    public override void InitializeSubState()
    {

    }

    private void SkewInput()
    {
        // Input y becomes world z, and the vector is then rotated by the camera's full rotation,
        // so forward on the stick means the camera's forward.
        _currentDirection = new Vector3(_ctx.CurrentMovementInput.x, 0.0f, _ctx.CurrentMovementInput.y);
        var skewMatrix = Matrix4x4.Rotate(Quaternion.Euler(_ctx.CameraTransform.eulerAngles));
        _skewedInput = skewMatrix.MultiplyPoint3x4(_currentDirection);
    }

    private void HandleMovement()
    {

        // The height that camera pitch adds is dropped before normalizing, so any non-zero input
        // moves at exactly CrawlSpeed. Zero input normalizes to zero and stops horizontal
        // movement.
        Vector3 temp = new Vector3(_skewedInput.x, 0.0f, _skewedInput.z);
        temp.Normalize();
        var skewedInput = temp * _ctx.CrawlSpeed;
        _ctx.MovementToApply.x = skewedInput.x;
        _ctx.MovementToApply.z = skewedInput.z;
    }
}
