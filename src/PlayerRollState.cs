/*
 * Rolling state. Entering starts a timer from RollingTime, flags the context as rolling, uses the
 * crouched collider shape and plays the roll animation. Each update pushes the player along their
 * facing at RollPower and counts the timer down. After it expires, crouch or the crawl toggle ends
 * the roll; without either, the roll continues.
 */
using UnityEngine;

public class PlayerRollState : PlayerBaseState
{
    /// <summary>
    /// Static, so it is shared by every roll instance; each EnterState resets it.
    /// </summary>
    public static float RollTime;

    public override string StateName => "Roll";

    public PlayerRollState(PlayerStateMachine currentContext, PlayerStateFactory playerStateFactory)
                : base(currentContext, playerStateFactory)
    {
        _stateEntered = false;
    }

    public override void EnterState()
    {
        AllowSwitch = false;
        RollTime = _ctx.RollingTime;
        _ctx.IsRolling = true;
        ChangeCC(_ctx.CC, new Vector3(0.0f, -0.55f, 0.2f), 0.25f, 1.0f);
        _ctx.PlayerAnimator.SetBool(_ctx.IsRollingHash, true);
        _stateEntered = true;
    }

    public override void UpdateState()
    {
        base.UpdateState();
        CheckSwitchState();
        HandleRoll();
        // The check runs before the decrement, so the switch comes at least one frame after the
        // time is used up.
        RollTime -= Time.deltaTime;
    }

    public override void ExitState()
    {
        _ctx.PlayerAnimator.SetBool(_ctx.IsRollingHash, false);
        _ctx.IsRolling = false;
    }

    public override void CheckSwitchState()
    {
        if(_ctx.IsCrouchPressed && RollTime <= 0.0f)
        {
            SwitchStates(_factory.Crouch());
        }
        else if( _ctx.IsCrawlToggled && RollTime <= 0.0f)
        {
            SwitchStates(_factory.Crawl());
        }
    }

    public override void InitializeSubState()
    {

    }

    private void HandleRoll()
    {
        // This state applies no gravity, so MovementToApply.y keeps the value it had when the roll
        // began.
        Vector3 temp = _ctx.transform.forward * _ctx.RollPower;
        _ctx.MovementToApply.x = temp.x;
        _ctx.MovementToApply.z = temp.z;
    }
}
