/*
 * Base class for objects the player can use. Its trigger callbacks turn the optional prompt canvas
 * on and off and keep _playerNear current for a subclass, which subscribes its own handler to an
 * input action.
 */
using UnityEngine;

public class Interactable : MonoBehaviour
{
    [SerializeField] public Canvas _commandsPromptCanvas;

    protected bool _playerNear;

    public UnityEngine.InputSystem.InputActionReference InteractInput;

    /// <summary>
    /// Left empty so subclasses such as CollectablePile can override it with their own setup.
    /// </summary>
    protected virtual void Awake() { }

    private void OnTriggerEnter(Collider other)
    {
        if(other.tag == "Player")
        {
            Debug.Log("Player is near interactable.");

            if (_commandsPromptCanvas != null)
            {
                _commandsPromptCanvas.enabled = true;
                Debug.Log("Canvas On");
            }

            _playerNear = true;

        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.tag == "Player")
        {
            Debug.Log("Player has left interactable.");

            if (_commandsPromptCanvas != null)
            {
                _commandsPromptCanvas.enabled = false;
                Debug.Log("Canvas off");
            }

            _playerNear = false;
        }
    }

    
}
