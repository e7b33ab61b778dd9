/*
 * Knocks over a stack of two rigidbodies when the player is inside the inherited trigger and
 * presses this component's interact action. Both bodies become non-kinematic, the top one gets a
 * forward impulse, and sound listeners are told where it happened. The _knockedOver flag makes
 * this happen only once.
 */
using UnityEngine;

public class KnockOver : Interactable
{
    [SerializeField] private Rigidbody _topItemRb;
    [SerializeField] private Rigidbody _middleItemRb;
    [SerializeField] private float _knockOverForce = 1.0f;
    [SerializeField] private UnityEngine.InputSystem.InputActionReference _interactReference;
    private bool _knockedOver;
    /// <summary>
    /// Records whether HandleKnockOver is attached, so OnEnable, which runs right after Awake on
    /// first enable, does not subscribe it a second time.
    /// </summary>
    private bool _methodsSubscribed;

    protected virtual void Awake()
    {
        _interactReference.action.performed += HandleKnockOver;
        _methodsSubscribed = true;
    }

    private void HandleKnockOver(UnityEngine.InputSystem.InputAction.CallbackContext ctx)
    {
        if(_playerNear && !_knockedOver)
        {
            // Physics moves a body only once isKinematic is off.
            _topItemRb.isKinematic = false;
            _middleItemRb.isKinematic = false;

            _topItemRb.AddForce(_topItemRb.transform.forward * _knockOverForce, ForceMode.Impulse);
            GameEvents.NotifySoundListeners("Items Falling", _middleItemRb.gameObject.transform.position);

            _knockedOver = true;
        }
    }
    private void OnEnable()
    {
        if (!_methodsSubscribed)
        {
            _interactReference.action.performed += HandleKnockOver;
            _methodsSubscribed = true;
        }
    }
    private void OnDisable()
    {
        _interactReference.action.performed -= HandleKnockOver;
        _methodsSubscribed = false;
    }
}
