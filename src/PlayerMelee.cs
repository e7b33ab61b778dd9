/*
 * Lets the player strike the latest enemy or animal inside its trigger while holding an object
 * named Knife, at most once per 0.8 seconds. The cooldown restarts on every such press, even
 * without a target.
 */
using UnityEngine;
using UnityEngine.InputSystem;



public class PlayerMelee : MonoBehaviour
{
    [SerializeField] InputActionReference _meleeReference;
    /// <summary>
    /// Set in Awake so the first OnEnable, which runs just after Awake, does not subscribe a second
    /// time.
    /// </summary>
    bool _methodsSubscribed;

    private float _meleeCooldown = 0.8f;
    private float _meleeTimer;
    private NPCHealthManager _targetHealthManager;
    private GameObject _target;

    private void Awake()
    {
        _meleeReference.action.performed += HandleAttack;
        _methodsSubscribed = true;
    }

    void Update()
    {
        // The timer is only decremented while it is not negative, so it settles slightly below
        // zero and later presses pass the <= 0 test.
        if(_meleeTimer >= 0)
        {
            _meleeTimer -= Time.deltaTime;
        }
    }

    void HandleAttack(InputAction.CallbackContext ctx)
    {
        if(_meleeTimer <= 0 && PlayerEquipmentManager.CurrentlyHeldToolOrWeapon != null && PlayerEquipmentManager.CurrentlyHeldToolOrWeapon.name == "Knife")
        {
            if(_targetHealthManager != null &&_targetHealthManager.Health > 0)
            {
                _targetHealthManager.HandleDamage(PlayerInformation.MeleeDamage);
                Debug.Log("attacked " + _target.name);
            }
            Debug.Log("MELEE");
            Debug.Log(_target);
            _meleeTimer = _meleeCooldown;
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.tag == "Enemy" || other.tag == "Animal")
        {
            _target = other.gameObject;
            _targetHealthManager = _target.GetComponent<NPCHealthManager>();
        }
    }

    private void OnTriggerExit(Collider other)
    {
        // Only leaving the current target clears it; a later entrant has already replaced an
        // earlier one.
        if (other.gameObject == _target)
        {
            _target = null;
            _targetHealthManager = null;
        }
    }

    void OnEnable()
    {
        if(!_methodsSubscribed)
        {
            _meleeReference.action.performed += HandleAttack;
            _methodsSubscribed = true;
        }
    }

    void OnDisable()
    {
        _meleeReference.action.performed -= HandleAttack;
        _methodsSubscribed = false;
    }
}
