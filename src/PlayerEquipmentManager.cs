/*
 * Holds four equipment slots, shows their names in four labels, and lets the D-pad pick which one
 * is held. Only the held slot's object stays active, and its label turns red. The held object is
 * kept in a static field so other components, such as the net and melee code, can check what the
 * player holds without a reference to this manager.
 */
using System.Reflection.Emit;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using TMPro;
using static UnityEngine.Rendering.DebugUI;

public class PlayerEquipmentManager : MonoBehaviour
{
    /// <summary>
    /// OnDPadInput indexes the slots as up 0, right 1, down 2, left 3; null means the slot is
    /// empty.
    /// </summary>
    [SerializeField] private GameObject[] _equippedToolsOrWeapons = new GameObject[4] { null, null, null, null };
    static private GameObject _currentlyHeldToolOrWeapon;

    int _cHTOWIndex;

    [SerializeField] TextMeshProUGUI[] _selectionOptions = new TextMeshProUGUI[4];

    public InputActionReference DPadInputs;

    public static GameObject CurrentlyHeldToolOrWeapon 
    { 
        get { return _currentlyHeldToolOrWeapon; } 
    }

    #region Dpad Activation

    private void Awake()
    {
        // Removed again in OnDestroy.
        DPadInputs.action.performed += OnDPadInput;
        
        // Slot 0 is held from the start, even when it is empty.
        _currentlyHeldToolOrWeapon = _equippedToolsOrWeapons[0];
        _selectionOptions[0].color = Color.red;
        _cHTOWIndex = 0;
        // Loops over the labels but also indexes the slot array, so the slot array must be at
        // least as long as the label array.
        for (int i=0; i< _selectionOptions.Length; i++)
        {
            if (_equippedToolsOrWeapons[i] != null)
            {
                _selectionOptions[i].text = _equippedToolsOrWeapons[i].name;
            }
            else
            {
                _selectionOptions[i].text = "Empty";
            }

            if (_equippedToolsOrWeapons[i] != _currentlyHeldToolOrWeapon && _equippedToolsOrWeapons[i] != null)
            {
                _equippedToolsOrWeapons[i].SetActive(false);
            }
        }
    }

    private void Start()
    {
        for (int i = 0; i < _selectionOptions.Length; i++)
        {
            if (_equippedToolsOrWeapons[i] != _currentlyHeldToolOrWeapon && _equippedToolsOrWeapons[i] != null)
            {
                _equippedToolsOrWeapons[i].SetActive(false);
            }
        }
    }

    private void OnDestroy()
    {
        DPadInputs.action.performed -= OnDPadInput;
    }

    /// <summary>
    /// Vertical wins over horizontal, so a value of (1, 0.8) selects slot 0. Horizontal input needs
    /// exactly 1 or -1.
    /// </summary>
    void OnDPadInput(InputAction.CallbackContext ctx)
    {
        Vector2 dpadVal = ctx.ReadValue<Vector2>();

        if(dpadVal.y > 0.5f)
        {
            ChangeHeldItem(0);
        }
        else if (dpadVal.y < -0.5f)
        {
            ChangeHeldItem(2);
        }
        else if (dpadVal.x == 1)
        {
            ChangeHeldItem(1);
        }
        else if (dpadVal.x == -1)
        {
            ChangeHeldItem(3);
        }
    }

    void ChangeHeldItem(int newIndex)
    {
        if (_currentlyHeldToolOrWeapon != null)
        {
            _currentlyHeldToolOrWeapon.SetActive(false);
        }

        _currentlyHeldToolOrWeapon = _equippedToolsOrWeapons[newIndex];

        if(_currentlyHeldToolOrWeapon != null)
        {
            _currentlyHeldToolOrWeapon.SetActive(true);
        }

        for(int i=0; i<_selectionOptions.Length; i++)
        {
            if(i == newIndex)
            {
                _selectionOptions[i].color = Color.red;
            }
            else
            {
                _selectionOptions[i].color = Color.white;
            }
        }

    }

    /// <summary>
    /// Only replaces the slot entry; labels and active state are not changed here.
    /// </summary>
    public void ChangeEquippedToolsOrWeapons(GameObject item, int index)
    {
        _equippedToolsOrWeapons[index] = item;
    }
    #endregion
}
