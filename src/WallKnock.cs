/*
 * Lets the player knock on a wall: while a Player-tagged collider is in the trigger, each interact
 * press raises a Wall Knock sound at the player's position. It does not derive from Interactable
 * and keeps its own nearness flag and player transform.
 */
using UnityEngine;

public class WallKnock : MonoBehaviour
{
    [SerializeField] private UnityEngine.InputSystem.InputActionReference _interactReference;

    private Transform _playerTransform;
    private bool _playerNear;
    /// <summary>
    /// Same one-subscription guard as KnockOver: Awake subscribes, OnDisable unsubscribes, and
    /// OnEnable subscribes again only when needed.
    /// </summary>
    private bool _methodsSubscribed;

    private void Awake()
    {
        _interactReference.action.performed += HandleKnock;
        _methodsSubscribed = true;
    }

    private void HandleKnock(UnityEngine.InputSystem.InputAction.CallbackContext ctx)
    {
        if(_playerNear)
        {
            GameEvents.NotifySoundListeners("Wall Knock", _playerTransform.position);
        }
    }
    private void OnTriggerEnter(Collider other)
    {
        if(other.tag == "Player")
        {
            _playerTransform = other.gameObject.transform;
            _playerNear = true;
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.tag == "Player")
        {
            // Cleared on exit, together with the flag that HandleKnock checks before it reads this
            // transform.
            _playerTransform = null;
            _playerNear = false;
        }
    }

    private void OnEnable()
    {
        if (!_methodsSubscribed)
        {
            _interactReference.action.performed += HandleKnock;
            _methodsSubscribed = true;
        }
    }
    private void OnDisable()
    {
        _interactReference.action.performed -= HandleKnock;
        _methodsSubscribed = false;
    }
}
