/*
 * Root state for a jump. Entering sets the upward speed and the jump animation. The sub-state
 * (Idle or Run, chosen at construction) supplies horizontal movement and gravity. Once the
 * controller is grounded and the lock has run out, control returns to a newly built Grounded
 * state.
 */
using UnityEngine;

public class PlayerJumpState : PlayerBaseState
{
 
    /// <summary>
    /// Seconds after launch during which landing is ignored, because CC.isGrounded can still report
    /// ground right after the jump starts.
    /// </summary>
    private float _jumpLock = 0.0f;

    public override string StateName => "Jump";

    public PlayerJumpState(PlayerStateMachine currentContext, PlayerStateFactory playerStateFactory)
            : base(currentContext, playerStateFactory)
    {
        _isRootState = true;
        _stateEntered = false;
        InitializeSubState();
    }

    public override void EnterState()
    {
        AllowSwitch = false;
        _jumpLock = 0.1f;
        _ctx.PlayerAnimator.SetBool(_ctx.IsJumpingHash, true);
        HandleJump();
        _stateEntered = true;
    }

    public override void UpdateState()
    {
        base.UpdateState();
        CheckSwitchState();
        _jumpLock -= Time.deltaTime;
    }

    public override void ExitState()
    {
        _ctx.PlayerAnimator.SetBool(_ctx.IsJumpingHash, false);
    }

    public override void CheckSwitchState()
    {
        if(_ctx.CC.isGrounded && _jumpLock <= 0.0f)
        {
            SwitchStates(_factory.Grounded());
        }
    }

    public override void InitializeSubState()
    {
        if (!_ctx.IsMovementPressed)
        {
            SetSubState(_factory.Idle());
        }
        else if (_ctx.IsMovementPressed)
        {
            SetSubState(_factory.Run());
        }
    }

    private void HandleJump()
    {
        // This sets rather than adds, so any earlier vertical speed is discarded.
        _ctx.MovementToApply.y = _ctx.InitialJumpVelocity * 0.5f;
    }
}
