/*
 * Root state for standing on the ground. At construction it picks Idle or Run as its sub-state
 * from the current movement input, and entering it also enters that sub-state. Each frame it
 * decides whether to launch a jump or move into stealth.
 */
using UnityEngine;

public class PlayerGroundedState : PlayerBaseState
{
    public override string StateName => "Grounded";

    public PlayerGroundedState(PlayerStateMachine currentContext, PlayerStateFactory playerStateFactory)
        : base(currentContext, playerStateFactory)
    {
        _isRootState = true;
        _stateEntered = false;
        InitializeSubState();
    }

    public override void EnterState()
    {
        AllowSwitch = false;
        _stateEntered = true;

        if (_currentSubState != null)
        {
            _currentSubState?.EnterState();
        }
    }

    public override void UpdateState()
    {
        base.UpdateState();
        CheckSwitchState();
    }

    public override void ExitState()
    {

    }

    public override void CheckSwitchState()
    {
        // Jump needs AllowSwitch, so a jump held through landing must first be released for the
        // switch timer. It also needs the context's IsGroundedSlope.
        if (_ctx.IsJumpPressed && AllowSwitch && _ctx.IsGroundedSlope)
        {
            SwitchStates(_factory.Jump());
        }
        else if(_ctx.IsCrouchPressed || (_ctx.IsCrawlToggled && !_ctx.IsSprintPressed))
        {
            if(AllowSwitch)
            SwitchStates(_factory.Stealth());
        }
    }

    public override void InitializeSubState()
    {
        // This runs once, from the constructor. Later input changes are handled by the sub-states
        // switching among themselves.
        if (!_ctx.IsMovementPressed)
        {
            SetSubState(_factory.Idle());
        }
        else if (_ctx.IsMovementPressed)
        {
            SetSubState(_factory.Run());
        }
    }
}
