using UnityEngine;
using UnityEngine.InputSystem;

public class AddQuestItemToInventory : MonoBehaviour
{
    [SerializeField] [Tooltip("")] private PlayerInput playerInput;

    public CharacterScreen characterScreen;
    public Inventory inventory;

    private void OnEnable()
    {
        GameEvents.ItemCollected += AddQuestItem;
    }

    private void OnDisable()
    {
        GameEvents.ItemCollected -= AddQuestItem;
    }

    /// <summary>
    /// Runs for every collected item, not only quest items, and hands control to the inventory
    /// screen by switching the player's input to the "UI" action map.
    /// </summary>
    void AddQuestItem(string objName, int amount)
    {
        Debug.Log("Add quest item to inventory");
        characterScreen.Open();
        playerInput.SwitchCurrentActionMap("UI"); // After they pick up the item, open the inventory and switch to the uiactionmap
    }
}
