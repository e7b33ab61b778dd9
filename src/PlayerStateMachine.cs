using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Drives player movement through a root state plus optional sub state, reads input through action
/// callbacks and moves the CharacterController once per physics step.
/// </summary>
public class PlayerStateMachine : MonoBehaviour
{
    public bool IsJumpPressed { get { return _isJumpPressed; } }
    public bool IsMovementPressed { get { return _isMovementPressed; } }
    public bool IsCrouchPressed { get { return _isCrouchPressed; } }
    public bool IsCrawlToggled { get { return _isCrawlToggled; } }
    public bool IsSprintPressed { get { return _isSprintPressed; } }
    public bool IsAimPressed { get { return _isAimPressed; } }
    public Vector3 CurrentMovementInput { get { return _currentMovementInput; } }
    public Transform CameraTransform;

    /// <summary>
    /// Static, so it is shared by every instance; while true, Update skips state updates and
    /// rotation but still realigns the model.
    /// </summary>
    public static bool InConversation;

    [HideInInspector] public CharacterController CC;
    [HideInInspector] public BoxCollider CrawlingCollider;

    // Input action references for capturing player input
    // R&D Reference: Unity Input System, Unity Action Input System
    // http://docs.unity3d.com/Packages/com.unity.inputsystem@1.0/manual/index.html
    public InputActionReference MovementInputReference;
    public InputActionReference JumpInputReference;
    public InputActionReference CrawlInputReference;
    public InputActionReference CrouchRollInputReference;
    public InputActionReference SprintInputReference;
    public InputActionReference AimInputReference;

    private Vector3 _currentMovementInput;
    private bool _isMovementPressed;
    private bool _isJumpPressed;
    private bool _isCrouchPressed;
    private bool _isCrawlToggled;
    private bool _isSprintPressed;
    private bool _isAimPressed;
    private bool _actionsSubscribed;

    [HideInInspector] public bool IsWalking;
    [HideInInspector] public bool IsRolling;

    [HideInInspector] public Vector3 MovementToApply;
    [HideInInspector] public Vector3 AimDirection;

    public float WalkSpeed;
    public float RunSpeed;
    public float SprintSpeed;
    public float CrawlSpeed;
    public float CrouchedSpeed;

    public float RotationSpeed;

    private Vector3 _otherNormal;

    #region Physics

    // set physics to slow down when jumping
    // measurement units used in Unity: https://docs.unity3d.com/ScriptReference/CharacterController.Move.html
    private float _slideFriction = 0.3f;
    /// <summary>
    /// Overwritten in Awake by SetupJumpVariables, so this initial value is used only before then.
    /// </summary>
    private float _gravity = Physics.gravity.y; // default: -9.81f;
    /// <summary>
    /// A small downward value keeps the controller pressed to the ground so isGrounded stays true
    /// between frames.
    /// </summary>
    private float _groundedGravity = -0.01f;
    private bool _isGroundedSlope;

    #endregion

    #region Animation

    [SerializeField] private Animator _playerAnimator;

    private int _isWalkingHash;
    private int _isRunningHash;
    private int _isJumpingHash;
    private int _isCrouchedHash;
    private int _isCrawlingHash;
    private int _isSprintingHash;
    private int _isRollingHash;

    #endregion

    #region Jump Variables

    private float _initialJumpVelocity;

    [SerializeField] private float _maxJumpHeight;
    [SerializeField] private float _maxJumpTime;

    #endregion

    #region Roll Variables

    [SerializeField] private float _rollPower;
    [SerializeField] private float _rollingTime;

    #endregion

    #region Variables to Store Player State

    [HideInInspector] public PlayerBaseState CurrentState;
    private PlayerStateFactory _states;

    #endregion

    #region Getters / Setters

    public float InitialJumpVelocity { get { return _initialJumpVelocity; } }
    public float GroundedGravity { get { return _groundedGravity; } }
    public float Gravity { get { return _gravity; } }
    public float RollPower { get { return _rollPower; } }
    public float RollingTime { get { return _rollingTime; } }
    public Animator PlayerAnimator { get { return _playerAnimator; } }
    public int IsWalkingHash { get { return _isWalkingHash; } }
    public int IsRunningHash { get { return _isRunningHash; } }
    public int IsJumpingHash { get { return _isJumpingHash; } }
    public int IsCrouchedHash { get { return _isCrouchedHash; } }
    public int IsCrawlingHash { get { return _isCrawlingHash; } }
    public int IsSprintingHash { get { return _isSprintingHash; } }
    public int IsRollingHash { get { return _isRollingHash; } }
    public bool IsGroundedSlope { get { return _isGroundedSlope; } }

    #endregion

    private void Awake()
    {
        // R&D Reference: Unity InputSystem Scripting
        // https://docs.unity3d.com/Packages/com.unity.inputsystem@1.6/manual/Scripting.html

        // initialize character controller
        CC = GetComponent<CharacterController>();
        CrawlingCollider = GetComponent<BoxCollider>();

        // instantiate Player State Machine
        _states = new PlayerStateFactory(this);
        // CurrentState must be set before the first Update, which calls UpdateStates on it with no
        // null check.
        CurrentState = _states.Grounded();

        // set up input action feature for movement
        // R&D Reference: Unity Input System, Unity Action Input System
        // http://docs.unity3d.com/Packages/com.unity.inputsystem@1.0/manual/index.html
        MovementInputReference.action.started += OnMovementInput;
        // Movement listens to started, performed and canceled so the stored vector returns to zero
        // on release.
        MovementInputReference.action.canceled += OnMovementInput;
        MovementInputReference.action.performed += OnMovementInput;

        // set up input action feature for jumping
        JumpInputReference.action.performed += OnJumpInput;
        // Listening to canceled as well lets ReadValueAsButton report false on release, clearing
        // the held flag.
        JumpInputReference.action.canceled += OnJumpInput;

        // set up input action feature for crouching
        CrouchRollInputReference.action.performed += OnCrouchInput;
        CrouchRollInputReference.action.canceled += OnCrouchInput;

        // set up input action feature for crawling
        CrawlInputReference.action.performed += OnCrawlInput;

        // set up input action feature for sprinting
        SprintInputReference.action.performed += OnSprintInput;
        SprintInputReference.action.canceled += OnSprintInput;

        // set animation parameter hashes
        _isWalkingHash = Animator.StringToHash("IsWalking");
        _isRunningHash = Animator.StringToHash("IsRunning");
        _isJumpingHash = Animator.StringToHash("IsJumping");
        _isCrouchedHash = Animator.StringToHash("IsCrouched");
        _isCrawlingHash = Animator.StringToHash("IsCrawling");
        _isSprintingHash = Animator.StringToHash("IsSprinting");
        _isRollingHash = Animator.StringToHash("IsRolling");

        // Marks that Awake already subscribed, so the OnEnable that follows it does not add a
        // second set of callbacks.
        _actionsSubscribed = true;

        // subscribe player death event
        GameEvents.PlayerDead += HandleDeath;

        // call method to set jump variables
        SetupJumpVariables();
    }

    private void Start()
    {
        // initially start outside crawling state
        CrawlingCollider.enabled = false;
    }

    // Update is called once per frame
    void Update()
    {
        // State updates and rotation pause during conversation; input flags keep changing through
        // the callbacks.
        if (!InConversation)
        {
            // call method to update states
            CurrentState.UpdateStates();

            // call method to handle player character rotation
            if (_isMovementPressed)
            {
                // Rotation runs only with movement input, because LookRotation needs a non-zero
                // direction.
                HandleRotation();
            }
        }
        else
        {
            // a conversation stops the horizontal movement; gravity stays
            MovementToApply.x = 0;
            MovementToApply.z = 0;
        }

        // R&D Reference: Unity Animation Package, Robot Kyle
        // https://docs.unity3d.com/Packages/com.unity.animation@1.0/manual/index.html
        // https://assetstore.unity.com/packages/essentials/emotions-pack-robot-kyle-162722

        // keep the animated model aligned with the player
        _playerAnimator.gameObject.transform.localPosition = new Vector3(0, -1.1f, 0);
        // Resets the model each frame so animation root motion cannot pull it away from the
        // controller.
        _playerAnimator.gameObject.transform.localEulerAngles = Vector3.zero;

    }

    private void FixedUpdate()
    {
        // add a slide effect on slopes, allow player to climb after moving for a while
        if (!_isGroundedSlope)
        {
            // Slide grows with slope steepness: a flat normal (y = 1) adds nothing, and a normal
            // of (0.5, 0.5, 0) with friction 0.3 adds 0.5 * 0.5 * 0.7 = 0.175 to x per step.
            MovementToApply.x += (1f - _otherNormal.y) * _otherNormal.x * (1f - _slideFriction);
            MovementToApply.z += (1f - _otherNormal.y) * _otherNormal.z * (1f - _slideFriction);
        }

        // Within FixedUpdate, Time.deltaTime returns the fixed step, so this is velocity times the
        // physics interval.
        CC.Move(MovementToApply * Time.deltaTime);

        // The slope test uses the normal from the previous Move, so the slope flag lags one
        // physics step behind.
        if (Vector3.Angle(Vector3.up, _otherNormal) >= CC.slopeLimit)
        {
            _isGroundedSlope = false;
        }
        else
        {
            _isGroundedSlope = true;
        }
    }

    // R&D Reference: Unity Input System, Unity Action Input System, Tutorial
    // http://docs.unity3d.com/Packages/com.unity.inputsystem@1.0/manual/index.html
    #region Input Handler
    void OnMovementInput(InputAction.CallbackContext ctx)
    {
        // The Vector2 maps to x and y; states reading CurrentMovementInput see forward/back in y,
        // not z.
        _currentMovementInput = ctx.ReadValue<Vector2>();

        // normalize the Vector3 so player doesn't move faster diagonally
        if (_currentMovementInput.magnitude > 1f)
        {
            // Only vectors longer than 1 are shortened, so partial stick tilt still gives slower
            // movement.
            _currentMovementInput.Normalize();
        }
        _isMovementPressed = _currentMovementInput.x != 0f || _currentMovementInput.y != 0f;
    }
    void OnJumpInput(InputAction.CallbackContext ctx)
    {
        _isJumpPressed = ctx.ReadValueAsButton();
    }
    void OnCrawlInput(InputAction.CallbackContext ctx)
    {
        // Turning crawl off always works; turning it on needs the controller grounded and not
        // rolling.
        if (_isCrawlToggled)
        {
            _isCrawlToggled = false;
        }
        else if(!_isCrawlToggled && CC.isGrounded && !IsRolling)
        {
            _isCrawlToggled = true;
        }
    }
    void OnCrouchInput(InputAction.CallbackContext ctx)
    {
        _isCrouchPressed = ctx.ReadValueAsButton();

        // don't allow crouch and crawl at the same time
        if (ctx.performed)
        {
            // Pressing crouch clears the crawl toggle, so both are never active at once.
            _isCrawlToggled = false;
        }
    }
    void OnSprintInput(InputAction.CallbackContext ctx)
    {
        // Sprint can only start on the ground, but release is always accepted so it never stays
        // stuck on.
        if(CC.isGrounded && ctx.performed)
        {
            _isSprintPressed = ctx.ReadValueAsButton();
            _isCrawlToggled = false;
        }
        else if(ctx.canceled)
        {
            _isSprintPressed = ctx.ReadValueAsButton();
        }
    }
    #endregion

    private void SetupJumpVariables()
    {
        // R&D Reference: Unity Scripting API, CharacterController
        // https://docs.unity3d.com/ScriptReference/CharacterController.html
        float timeToApex = _maxJumpTime / 2;

        // formula is derived from the equation y = v0t + 1/2(a)t^2 (third equation of kinematics)
        // 0 = (v0)(timeToApex) + 1/2(gravity)(timeToApex)^2) -> gravity = -2 * jumpHeight / timeToApex^2
        _gravity = (-2 * _maxJumpHeight) / Mathf.Pow(timeToApex, 2);

        // formula is derived from the equation v = v0 + a * t (first equation of kinematics)
        // 0 = v0 + gravity * timeToApex -> v0 = -gravity * timeToApex
        _initialJumpVelocity = (2 * _maxJumpHeight) / timeToApex;

    }

    private void HandleRotation()
    {
        // handle player rotation on ground
        Vector3 targetRotation = Vector3.zero;

        if (_isAimPressed)
        {
            // Both branches build the same horizontal direction from MovementToApply; y is zeroed
            // so the player only yaws.
            targetRotation = new Vector3(MovementToApply.x, 0, MovementToApply.z);
        }
        else
        {
            targetRotation = new Vector3(MovementToApply.x, 0.0f, MovementToApply.z);
        }

        // change player rotation
        Quaternion targetQuaternion = Quaternion.LookRotation(targetRotation, Vector3.up);

        // RotationSpeed * deltaTime is the fraction turned per frame, so turning is eased rather
        // than instant.
        transform.rotation = Quaternion.Slerp(transform.rotation, targetQuaternion, RotationSpeed * Time.deltaTime);
    }

    // R&D Reference: Unity Documentation CharacterController
    // https://docs.unity3d.com/ScriptReference/CharacterController.html
    private void OnControllerColliderHit(ControllerColliderHit other)
    {
        // Keeps the last surface normal hit during Move; FixedUpdate reads it for slide and slope
        // tests.
        _otherNormal = other.normal;
    }

    // when the method is called by the GameEvent
    private void HandleDeath()
    {
        // remove input callbacks
        // R&D Reference: Unity Input System, Unity Action Input System
        // http://docs.unity3d.com/Packages/com.unity.inputsystem@1.0/manual/index.html
        MovementInputReference.action.started -= OnMovementInput;
        MovementInputReference.action.canceled -= OnMovementInput;
        MovementInputReference.action.performed -= OnMovementInput;

        // unsubscribe from input events (note, started, performed, canceled events are called separately in InputSystem)
        // R&D Reference: Unity Input System, Unity Action Input System
        JumpInputReference.action.performed -= OnJumpInput;
        JumpInputReference.action.canceled -= OnJumpInput;

        // R&D Reference: Unity Input System, Unity Action Input System
        CrouchRollInputReference.action.performed -= OnCrouchInput;
        CrouchRollInputReference.action.canceled -= OnCrouchInput;

        // R&D Reference: Unity Input System, Unity Action Input System
        CrawlInputReference.action.performed -= OnCrawlInput;

        // R&D Reference: Unity Input System, Unity Action Input System
        SprintInputReference.action.performed -= OnSprintInput;
        SprintInputReference.action.canceled -= OnSprintInput;

        // update player death count
        PlayerInformation.numPlayerDeaths++;
    }

    private void OnEnable()
    {
        // Only resubscribes after OnDisable cleared the flag, avoiding duplicate callbacks when
        // the object is enabled after Awake.
        if (!_actionsSubscribed)
        {
            // set up input action feature for movement
            // When input system receives an input that matches the specified action, then the input system invokes the action callback
            // R&D Reference: Unity Input System, Unity Action Input System
            // http://docs.unity3d.com/Packages/com.unity.inputsystem@1.0/manual/index.html

            // set up input action feature for movement
            // R&D Reference: Unity InputSystem Scripting
            MovementInputReference.action.started += OnMovementInput;
            MovementInputReference.action.canceled += OnMovementInput;
            MovementInputReference.action.performed += OnMovementInput;

            // set up input action feature for jumping
            JumpInputReference.action.performed += OnJumpInput;
            JumpInputReference.action.canceled += OnJumpInput;

            // set up input action feature for crouching
            CrouchRollInputReference.action.performed += OnCrouchInput;
            CrouchRollInputReference.action.canceled += OnCrouchInput;

            // set up input action feature for crawling
            CrawlInputReference.action.performed += OnCrawlInput;

            // set up input action feature for sprinting
            SprintInputReference.action.performed += OnSprintInput;
            SprintInputReference.action.canceled += OnSprintInput;

            _actionsSubscribed = true;

            // subscribe player death event
            GameEvents.PlayerDead += HandleDeath;
        }
    }

    private void OnDisable()
    {
        // prevent errors during scene switching and reloading that causes
        // input action callbacks to be null -> causing errors since scene objects
        // are destroyed before new objects are initialized (happens after sceneAwake)
        // remove input callbacks
        MovementInputReference.action.started -= OnMovementInput;
        MovementInputReference.action.canceled -= OnMovementInput;
        MovementInputReference.action.performed -= OnMovementInput;

        // unsubscribe from input events (note, started, performed, canceled events are called separately in InputSystem)
        // R&D Reference: Unity Input System, Unity Action Input System
        JumpInputReference.action.performed -= OnJumpInput;
        JumpInputReference.action.canceled -= OnJumpInput;

        // unsubscribe from input events (note, started, performed, canceled events are called separately in InputSystem)
        // R&D Reference: Unity Input System, Unity Action Input System
        CrouchRollInputReference.action.performed -= OnCrouchInput;
        CrouchRollInputReference.action.canceled -= OnCrouchInput;

        // unsubscribe from input events (note, started, performed, canceled events are called separately in InputSystem)
        // R&D Reference: Unity Input System, Unity Action Input System
        CrawlInputReference.action.performed -= OnCrawlInput;

        // unsubscribe from input events (note, started, performed, canceled events are called separately in InputSystem)
        // R&D Reference: Unity Input System, Unity Action Input System
        SprintInputReference.action.performed -= OnSprintInput;
        SprintInputReference.action.canceled -= OnSprintInput;

        // Allows the next OnEnable to subscribe again.
        _actionsSubscribed = false;

        // unsubscribe
        GameEvents.PlayerDead -= HandleDeath;

    }
}
