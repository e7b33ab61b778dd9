/*
 * Shared base for the player's hierarchical states: a state with _isRootState set is held in the
 * context's CurrentState and may own one sub-state, which points back to it as its super state.
 * Each frame UpdateStates runs the root's UpdateState and then its sub-state's. A switch exits the
 * old state and enters the new one, then either replaces the context's root or links the new state
 * under the old one's super state. Every state reads input from, and writes MovementToApply on,
 * the shared context.
 */
using UnityEngine;

public abstract class PlayerBaseState
{
    protected PlayerStateMachine _ctx;
    protected PlayerStateFactory _factory;

    protected PlayerBaseState _currentSuperState;
    protected PlayerBaseState _currentSubState;

    protected bool _isRootState = false;

    protected bool _stateEntered = false;

    public abstract string StateName { get; }

    public bool AllowSwitch { get; protected set; }

    /// <summary>
    /// Seconds that crouch and jump must both stay released before AllowSwitch turns on. It counts
    /// down by Time.deltaTime and is never refilled in this class.
    /// </summary>
    protected float _switchTimer = 0.05f;

    public PlayerBaseState(PlayerStateMachine currentContext, PlayerStateFactory playerStateFactory)
    {
        _ctx = currentContext;
        _factory = playerStateFactory;
    }

    /// <summary>
    /// The state is entered lazily here on its first update if no switch has entered it yet. This
    /// way a sub-state chosen in a constructor still gets EnterState before it acts.
    /// </summary>
    public virtual void UpdateState()
    {
        if (!_stateEntered)
            EnterState();

        HandleMovementAnimations();
        CheckAllowSwitch();
    }

    public void UpdateStates()
    {
        UpdateState();
        _currentSubState?.UpdateState();
    }

    protected void SwitchStates(PlayerBaseState newState)
    {
        // Exits this state to keep machine clean
        ExitState();

        // New state enter
        newState.EnterState();

        // A root state replaces the context's current state. A sub-state instead hands the new
        // state to its super state, which links the new state as its sub-state and sets itself as
        // that state's super state.
        if (_isRootState)
        {
            // Switch current state of context
            _ctx.CurrentState = newState;
        }
        else if (_currentSuperState != null)
        {
            _currentSuperState.SetSubState(newState);
        }
    }

    protected void SetSuperState(PlayerBaseState newSuperState)
    {
        _currentSuperState = newSuperState;
    }

    protected void SetSubState(PlayerBaseState newSubState)
    {
        _currentSubState = newSubState;
        newSubState.SetSuperState(this);
    }

    protected void LogCurrentState()
    {
        Debug.Log("Player State: " + StateName);
    }

    public abstract void EnterState();

    public abstract void ExitState();

    public abstract void CheckSwitchState();

    public abstract void InitializeSubState();

    /// <summary>
    /// Nothing in this method turns AllowSwitch off, and holding crouch or jump freezes the
    /// countdown. Example: with 0.02 s frames, 0.05 becomes 0.03, then 0.01, then -0.01 on the
    /// third frame, and AllowSwitch turns on during the fourth.
    /// </summary>
    protected void CheckAllowSwitch()
    {
        if (!_ctx.IsCrouchPressed && !_ctx.IsJumpPressed && _switchTimer >= 0)
        {
            _switchTimer -= Time.deltaTime;
        }
        else if (!_ctx.IsCrouchPressed && !_ctx.IsJumpPressed && _switchTimer < 0)
        {
            AllowSwitch = true;
        }

    }

    protected void ChangeCC(CharacterController _cc, Vector3 _newCenter, float _newRadius, float _newHeight)
    {
        _cc.center = _newCenter;
        _cc.radius = _newRadius;
        _cc.height = _newHeight;
    }

    protected void HandleGravity()
    {
        // && binds tighter than ||, so this means (not rising and airborne) or jump not held.
        // Releasing jump while still rising therefore counts as falling.
        bool isFalling = _ctx.MovementToApply.y <= 0.0f && !_ctx.CC.isGrounded || !_ctx.IsJumpPressed;
        float fallMultiplier = 2.0f;

        if (_ctx.CC.isGrounded)
        {
            // A jump's upward speed is kept; any downward speed is replaced, so it does not build up
            // while grounded and walking off an edge starts the fall from rest.
            _ctx.MovementToApply.y = Mathf.Max(_ctx.MovementToApply.y, 0.0f) + _ctx.GroundedGravity;
        }
        else if (isFalling)
        {
            // Falling uses double gravity but stores the average of the old and new speeds, so the
            // net change each frame is Gravity*deltaTime. Example: Gravity -10, deltaTime 0.02,
            // speed 0 gives a new speed of -0.4 and a stored speed of -0.2.
            float previousYVelocity = _ctx.MovementToApply.y;
            float newYVelocity = _ctx.MovementToApply.y + (_ctx.Gravity * fallMultiplier * Time.deltaTime);
            float nextYVelocity = (previousYVelocity + newYVelocity) * .5f;
            _ctx.MovementToApply.y = nextYVelocity;
        }
        else
        {
            // Rising with jump held uses single gravity, so averaging removes only half of
            // Gravity*deltaTime per frame and the ascent slows more gently.
            float previousYVelocity = _ctx.MovementToApply.y;
            float newYVelocity = _ctx.MovementToApply.y + (_ctx.Gravity * Time.deltaTime);
            float nextYVelocityDefault = (previousYVelocity + newYVelocity) * .5f;
            _ctx.MovementToApply.y = nextYVelocityDefault;
        }
    }

    /// <summary>
    /// Sprinting is forced off while the root state is a PlayerStealthState. Running follows the
    /// raw input length above 0.5, independent of the sprint flag.
    /// </summary>
    protected void HandleMovementAnimations()
    {
        _ctx.PlayerAnimator.SetBool(_ctx.IsWalkingHash, _ctx.IsMovementPressed);

        if (_ctx.CurrentState is PlayerStealthState)
        {
            _ctx.PlayerAnimator.SetBool(_ctx.IsSprintingHash, false);
        }
        else _ctx.PlayerAnimator.SetBool(_ctx.IsSprintingHash, _ctx.IsSprintPressed);

        if (_ctx.CurrentMovementInput.magnitude > 0.5f) _ctx.PlayerAnimator.SetBool(_ctx.IsRunningHash, true);
        else _ctx.PlayerAnimator.SetBool(_ctx.IsRunningHash, false);
    }
}
