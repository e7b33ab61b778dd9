/*
 * A pickup pile that hands out its items once, when the player is inside its trigger and presses
 * the interact action. Awake resets the mesh states, fills the pile and subscribes GiveItems to
 * the inherited InteractInput action, and OnDestroy removes that subscription. GiveItems swaps the
 * visible meshes and reports the contents through GameEvents.CollectItem. It then clears
 * _hasItems, which acts as the one-shot guard.
 */
using UnityEngine;

public class CollectablePile : Interactable
{
    [SerializeField] private bool _toolNeeded;
    [SerializeField] private string _neededTool;
    [SerializeField] private GameObject[] _meshesToTurnOff;
    [SerializeField] private GameObject[] _meshesToTurnOn;
    [SerializeField] private string _itemContainedHere;
    [SerializeField] private bool _randomAmount;
    [SerializeField] private int _amountIfNotRandom;

    private int _amountContainedHere;
    [SerializeField] private bool _hasItems;


    /// <summary>
    /// Shows the full-pile meshes and hides the emptied-pile meshes, so every pile starts full
    /// whatever state they had in the scene.
    /// </summary>
    protected override void Awake()
    {
        if(_meshesToTurnOff != null)
        {
            foreach(GameObject g in _meshesToTurnOff)
            {
                g.SetActive(true);
            }
        }
        if(_meshesToTurnOn != null)
        {
            foreach(GameObject g in _meshesToTurnOn)
            {
                g.SetActive(false);
            }
        }
        
        _hasItems = true;

        if(_randomAmount)
        {
            // The int overload excludes the upper bound, so a random pile holds 1, 2 or 3 items.
            _amountContainedHere = Random.Range(1, 4);
        }
        else
        {
            _amountContainedHere = _amountIfNotRandom;
        }

        InteractInput.action.performed += GiveItems;
    }

    /// <summary>
    /// Unsubscribing stops the shared input action from calling back into a destroyed pile.
    /// </summary>
    private void OnDestroy()
    {
        InteractInput.action.performed -= GiveItems;
    }
    private void GiveItems(UnityEngine.InputSystem.InputAction.CallbackContext _ctx)
    {
        // Both conditions must hold: _playerNear is kept by Interactable's trigger callbacks, and
        // _hasItems makes the pile give out only once.
        if(_hasItems && _playerNear)
        {
            // Both branches of the _toolNeeded check do the same steps: swap the meshes, send the
            // item name and amount, then mark the pile empty so later presses do nothing.
            if(_toolNeeded)
            {
                if(_meshesToTurnOff != null)
                {
                    foreach (GameObject g in _meshesToTurnOff)
                    {
                        g.SetActive(false);
                    }
                }
                if (_meshesToTurnOn != null)
                {
                    foreach (GameObject g in _meshesToTurnOn)
                    {
                        g.SetActive(true);
                    }
                }
                GameEvents.CollectItem(_itemContainedHere, _amountContainedHere);
                _hasItems = false;
            }
            else if(!_toolNeeded)
            {
                if (_meshesToTurnOff != null)
                {
                    foreach (GameObject g in _meshesToTurnOff)
                    {
                        g.SetActive(false);
                    }
                }
                if (_meshesToTurnOn != null)
                {
                    foreach (GameObject g in _meshesToTurnOn)
                    {
                        g.SetActive(true);
                    }
                }
                GameEvents.CollectItem(_itemContainedHere, _amountContainedHere);
                _hasItems = false;
            }
        }
    }
}
