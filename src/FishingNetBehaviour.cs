/*
 * Drives a throwable net held as a child of another object. Holding the tool action charges a
 * throw force, and releasing it throws the net with physics if it is the currently held equipment.
 * Touching the player afterwards snaps the net back to its starting local pose. Awake records the
 * parent and pose that recovery restores, and _newThrown gates throwing, recovery and fish
 * catching, so each throw must be recovered before the next.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class FishingNetBehaviour : MonoBehaviour
{
    public InputActionReference ToolActionReference;

    bool _isToolPressed;
    bool _actionsSubscribed;

    private GameObject _transformParent;

    private Vector3 _startingLocalPosition;
    private Vector3 _startingLocalEulers;
    private Rigidbody _rb;
    private MeshCollider _collider;

    /// <summary>
    /// Starts at 3.5 and grows by one per second of holding; for example, holding for 2 seconds
    /// gives 5.5. It stops growing once past 7 and is reset to 3.5 after each throw.
    /// </summary>
    private float _throwForce = 3.5f;

    private bool _newThrown;

    private int _fishCaught;

    void Awake()
    {
        _rb = gameObject.GetComponent<Rigidbody>();
        _collider = gameObject.GetComponent<MeshCollider>();
        _rb.useGravity = false;
        _collider.enabled = false;
        // The net must start parented; this parent is both the aim direction for the throw and
        // where recovery reattaches the net.
        _transformParent = gameObject.transform.parent.gameObject;
        _startingLocalPosition = gameObject.transform.localPosition;
        _startingLocalEulers = gameObject.transform.localEulerAngles;
    }

    void Update()
    {
        if(_isToolPressed)
        {
            if(_throwForce <= 7)
            {
                _throwForce += Time.deltaTime;
                Debug.Log(_throwForce);
            }
        }
    }

    void ThrowNet()
    {
        if(PlayerEquipmentManager.CurrentlyHeldToolOrWeapon == this.gameObject) 
        {
            if (!_newThrown)
            {   
                Debug.Log("FISHING NET ATTACK");
                
                // Detaching lets the rigidbody move in world space instead of following the
                // holder.
                gameObject.transform.parent = null;

                _rb.angularDrag = 0.1f;
                _rb.drag = 0.01f;
                _rb.useGravity = true;

                _rb.AddForce((_transformParent.transform.forward + Vector3.up) * _throwForce, ForceMode.Impulse); 
                _collider.enabled = true;
                _newThrown = true;
                _throwForce = 3.5f;
            }
            
        }
        
    }

    /// <summary>
    /// Receives both performed and canceled: performed sets the charging flag, and canceled clears
    /// it and triggers the throw.
    /// </summary>
    void OnToolUse(InputAction.CallbackContext ctx)
    {
        _isToolPressed = ctx.ReadValueAsButton();
        
        if (ctx.canceled)
        {
           ThrowNet();
        }
    }

    void OnDisable()
    {
        ToolActionReference.action.performed -= OnToolUse;
        ToolActionReference.action.canceled -= OnToolUse;
        _actionsSubscribed = false;
    }

    void OnEnable()
    {
        if (!_actionsSubscribed) 
        {
            ToolActionReference.action.performed += OnToolUse;
            ToolActionReference.action.canceled += OnToolUse;
            _actionsSubscribed = true;
        }

    }

    private void OnTriggerEnter(Collider other)
    {
        if(other.tag == "Player" && _newThrown != false)
        {
            _rb.useGravity = false;
            _rb.velocity = Vector3.zero;
            _collider.enabled = false;
            gameObject.transform.parent = _transformParent.transform;
            gameObject.transform.localPosition = _startingLocalPosition;
            gameObject.transform.localEulerAngles = _startingLocalEulers;
            _newThrown = false;
            Debug.Log("Fishing Net Recovered");
        }
        else if (other.tag == "Fish" && _newThrown)
        {
            Destroy(other.gameObject);
            _fishCaught++;
        }
        else if(other.tag == "Enemy")
        {
            Debug.Log("Looks like they got a little tangled up");
        }
    }
}
