/*
 * Builds player states bound to one context and to this factory. Every call returns a new
 * instance, so each switch starts with fresh fields such as the entered flag, switch timer and
 * locks. Grounded and Jump also choose their sub-state in their constructors, from the input at
 * the moment they are built.
 */
using UnityEngine;

public class PlayerStateFactory
{
    PlayerStateMachine _context;

    public PlayerStateFactory(PlayerStateMachine currentContext)
    {
        _context = currentContext;
    }

    public PlayerBaseState Idle()
    {
        return new PlayerIdleState(_context, this);
    }

    public PlayerBaseState Run()
    {
        return new PlayerRunState(_context, this);
    }

    public PlayerBaseState Grounded()
    {
        return new PlayerGroundedState(_context, this);
    }

    public PlayerBaseState Stealth()
    {
        return new PlayerStealthState(_context, this);
    }

    public PlayerBaseState Jump()
    {
        return new PlayerJumpState(_context, this);
    }

    public PlayerBaseState Crawl()
    {
        return new PlayerCrawlState(_context, this);
    }

    public PlayerBaseState Crouch()
    {
        return new PlayerCrouchedState(_context, this);
    }

    public PlayerBaseState Roll()
    {
        return new PlayerRollState(_context, this);
    }
}
