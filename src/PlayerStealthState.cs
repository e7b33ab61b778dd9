/*
 * Root state for low-profile movement, holding a roll, crouch or crawl sub-state chosen from the
 * player's input when the state is constructed. Each update runs the base update and then checks
 * the switch rules in a fixed order, leading back to the grounded or jump state. On exit it clears
 * the stealth animation flags, restores the standing controller shape and disables the crawling
 * collider.
 */
using TMPro;
using UnityEngine;

public class PlayerStealthState : PlayerBaseState
{
    public override string StateName
    {
        get { return "Stealth"; }
    }

    public PlayerStealthState(PlayerStateMachine currentContext, PlayerStateFactory playerStateFactory) : base(currentContext, playerStateFactory)
    {
        // set root state
        _isRootState = true;
        _stateEntered = false;
        InitializeSubState();
    }

    public override void EnterState()
    {
        // prevent player from exiting prematurely - effectively locking player when in 
        // state to allow animation to be complete
        AllowSwitch = false;

        _stateEntered = true;

        // check current sub state (could be null)
        if (_currentSubState != null) { _currentSubState.EnterState(); }

    }

    public override void UpdateState()
    {
        base.UpdateState();

        // check current state (switch to another if necessary)
        CheckSwitchState();
    }

    public override void ExitState()
    {
        _ctx.PlayerAnimator.SetBool(_ctx.IsCrouchedHash, false);
        _ctx.PlayerAnimator.SetBool(_ctx.IsCrawlingHash, false);
        _ctx.PlayerAnimator.SetBool(_ctx.IsRollingHash, false);

        _ctx.IsRolling = false;

        // R&D Reference: Unity Documentation CharacterController
        // https://docs.unity3d.com/ScriptReference/CharacterController.html

        // reset CharacterController size
        ChangeCC(_ctx.CC, new Vector3(0, -0.15f, 0), 0.17f, 1.75f);
        _ctx.CrawlingCollider.enabled = false;

    }

    public override void CheckSwitchState()
    {
        // Order matters here: releasing crouch leaves the crouched sub-state before the jump check
        // runs, so a jump from crouch needs crouch still held and a grounded slope.
        if (_currentSubState is PlayerCrouchedState && !_ctx.IsCrouchPressed)
        {
            SwitchStates(_factory.Grounded());
        }
        else if (_currentSubState is PlayerCrawlState && !_ctx.IsCrouchPressed && !_ctx.IsCrawlToggled)
        {
            SwitchStates(_factory.Grounded());
        }
        else if (_ctx.IsJumpPressed && _currentSubState is PlayerCrouchedState && _ctx.IsGroundedSlope)
        {
            SwitchStates(_factory.Jump());
        }
        else if (_ctx.IsSprintPressed && !(_currentSubState is PlayerRollState) && AllowSwitch)
        {
            // Sprint ends stealth, except mid-roll and while AllowSwitch is false, which
            // EnterState sets.
            SwitchStates(_factory.Grounded());
        }
        else if (_currentSubState is PlayerRollState && PlayerRollState.RollTime <= 0f && !_ctx.IsCrouchPressed && !_ctx.IsCrawlToggled)
        {
            // A finished roll leaves this state only when neither crouch nor crawl is held.
            SwitchStates(_factory.Grounded());
        }
    }

    public override void InitializeSubState()
    {
        // Crouch while moving but not walking starts a roll, and crouch while walking or standing
        // still gives the crouched sub-state; both outrank a crawl toggle. With none of these, the
        // sub-state stays null, which EnterState checks for.
        if (_ctx.IsCrouchPressed && !_ctx.IsWalking && _ctx.IsMovementPressed)
        {
            SetSubState(_factory.Roll());
        }
        else if (_ctx.IsCrouchPressed && (_ctx.IsWalking || !_ctx.IsMovementPressed))
        {
            SetSubState(_factory.Crouch());
        }
        else if (_ctx.IsCrawlToggled)
        {
            SetSubState(_factory.Crawl());
        }
    }
}
