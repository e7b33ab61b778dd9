/*
 * Sub-state for no movement input. It clears horizontal movement on a grounded slope, applies
 * gravity, logs its name every frame, and switches to Run once movement is pressed.
 */
using UnityEngine;

public class PlayerIdleState : PlayerBaseState
{
    public override string StateName => "Idle";

    public PlayerIdleState(PlayerStateMachine currentContext, PlayerStateFactory playerStateFactory)
            : base(currentContext, playerStateFactory)
    {
        _stateEntered = false;
    }

    public override void EnterState()
    {
        AllowSwitch = false;
        _stateEntered = true;
    }

    public override void UpdateState()
    {
        base.UpdateState();
        CheckSwitchState();
        // Off the ground, horizontal speed keeps whatever the previous state wrote, so momentum
        // carries through a jump.
        if (_ctx.IsGroundedSlope)
        {
            _ctx.MovementToApply.x = 0;
            _ctx.MovementToApply.z = 0;
        }
        HandleGravity();
        LogCurrentState();
    }

    public override void ExitState()
    {

    }

    public override void CheckSwitchState()
    {
        if (_ctx.IsMovementPressed)
        {
            SwitchStates(_factory.Run());
        }
    }

    public override void InitializeSubState()
    {

    }
}
