/*
 * Drives a UI Toolkit journal with an inventory tab and a crafting tab. OnEnable finds the
 * player's PlayerInput and the named UI elements. Start hooks input actions and button clicks to
 * handlers and records the grid's slots, and OnDisable removes those hooks. Opening the journal
 * switches the player's action map to UI, and closing it switches back to Gameplay. Items go into
 * the first grid slot without a background image. The crafting tab restyles the axe button from
 * CheckForRequirements, which compares held items with axeRequirements by FriendlyName. Update
 * keeps button focus in step with whether the keyboard or gamepad scheme is active.
 */
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine;
using UnityEngine.UIElements;

public class InventoryManager : MonoBehaviour
{
    /// <summary>
    /// Index 0 is the item CraftAxeButtonPressed adds when requirements are met, so the list needs
    /// at least one entry by then.
    /// </summary>
    public List<ItemDefinition> possibleItems;  
    /// <summary>
    /// Items the player holds. AddItemToInventory appends here only when a grid slot took the icon,
    /// and CheckForRequirements reads this list.
    /// </summary>
    public List<ItemDefinition> itemsInInventory = new List<ItemDefinition>();
    /// <summary>
    /// Filled once in Start with the grid's children in layout order.
    /// </summary>
    public List<VisualElement> gridSlots = new List<VisualElement>();

    /// <summary>
    /// Each entry is matched by FriendlyName against itemsInInventory and counts at most once.
    /// </summary>
    public List<ItemDefinition> axeRequirements;

    public ItemDefinition axe;

    public InputActionReference OpenInventoryReference;
    public InputActionReference CloseInventoryReference;
    public InputActionReference DropItemReference;
    public InputActionReference CycleTabsReference;
    public InputActionReference CycleTabsLeftReference;

    public Button InventoryButton;
    public Button CraftingButton;
    public Button DropItemButton;
    public Button CraftAxeButton;

    /// <summary>
    /// Set in Start to the first grid child that can take focus.
    /// </summary>
    public VisualElement currentTopFocusable;
    public VisualElement inventoryGrid;
    public VisualElement inventoryPage;
    public VisualElement craftingPage;
    public VisualElement theJournalInventory;

    /// <summary>
    /// Compared with PlayerInput.currentControlScheme, so these strings must equal the scheme names
    /// that PlayerInput reports.
    /// </summary>
    const string gamepadScheme = "Gamepad";
    const string mouseScheme = "Keyboard";
    /// <summary>
    /// Starts empty, so the first Update sees a change for any non-empty scheme and calls
    /// OnControlsChanged.
    /// </summary>
    string previousControlScheme = "";

    PlayerInput playerInput;

    [SerializeField]
    [Tooltip("Reference to the current event system")]
    EventSystem eventSystem;

    /// <summary>
    /// True while the inventory tab is shown and false while the crafting tab is shown.
    /// ToggleInventory uses it to pick which tab button gets focus on open.
    /// </summary>
    bool inventoryPageOpen = true;
    bool journalOpen = false;
    bool axeRequirementsFilled = false;

    void OnEnable()
    {
        // Needs a GameObject tagged Player that carries a PlayerInput. FindWithTag returns null
        // when there is none, and the next line then throws.
        var playerDefault = GameObject.FindWithTag("Player");
        playerInput = playerDefault.GetComponent<PlayerInput>();

        // Elements are found by name. Q returns null for a name the document lacks, and the
        // hookups in Start then fail.
        VisualElement root = GetComponent<UIDocument>().rootVisualElement;

        theJournalInventory = root.Q<VisualElement>("TheJournal");
        inventoryPage = root.Q<VisualElement>("InventoryPage");
        craftingPage = root.Q<VisualElement>("CraftingPage");
        inventoryGrid = root.Q<VisualElement>("Grid");

        InventoryButton = root.Q<Button>("InventoryButton");
        CraftingButton = root.Q<Button>("CraftingButton");
        CraftAxeButton = root.Q<Button>("CraftAxeButton");

        DropItemButton = root.Q<Button>("DropButton");
    }

    void Start()
    {
        // Open and close share ToggleInventory, so journalOpen decides the result, not which
        // action fired.
        OpenInventoryReference.action.performed += ToggleInventory;
        CloseInventoryReference.action.performed += ToggleInventory;

        DropItemReference.action.performed += DropItem;

        // Both directions share CycleTabs. With only two tabs, it simply flips between them, so
        // the direction makes no difference.
        CycleTabsReference.action.performed += CycleTabs;
        CycleTabsLeftReference.action.performed += CycleTabs;

        InventoryButton.clicked += InventoryButtonPressed;
        CraftingButton.clicked += CraftingButtonPressed;
        DropItemButton.clicked += DropItemPressed;
        
        CraftAxeButton.clicked += CraftAxeButtonPressed;

        // Slots are recorded in child order. AddItemToInventory reads the grid directly rather
        // than this list.
        foreach (var child in inventoryGrid.Children())
        {
            gridSlots.Add(child);
        }

        // On each UI display show, store the first button in an element and give it focus
        var firstChild = inventoryGrid.Children();

        // The return ends Start at the first focusable child, so code added after this loop would
        // not run whenever such a child exists.
        foreach (var child in firstChild)
        {
            if (child.canGrabFocus)
            {
                currentTopFocusable = child;
                child.Focus();

                return;
            }
        }
    }

    void OnDisable()
    {
        // Mirrors every subscription made in Start, so input and clicks stop reaching the handlers
        // while this component is disabled.
        OpenInventoryReference.action.performed -= ToggleInventory;
        CloseInventoryReference.action.performed -= ToggleInventory;

        DropItemReference.action.performed -= DropItem;

        CycleTabsReference.action.performed -= CycleTabs;
        CycleTabsLeftReference.action.performed -= CycleTabs;

        InventoryButton.clicked -= InventoryButtonPressed;
        CraftingButton.clicked -= CraftingButtonPressed;

        DropItemButton.clicked -= DropItemPressed;

        CraftAxeButton.clicked -= CraftAxeButtonPressed;
    }

    void ToggleInventory(InputAction.CallbackContext ctx)
    {
        // Open the inventory
        if (journalOpen == false)
        {
            // The tab that was last shown stays shown, because neither page's display is changed
            // here.
            theJournalInventory.style.display = DisplayStyle.Flex;

            if (inventoryPageOpen == true)
            {
                InventoryButton.Focus();
            }

            else if (inventoryPageOpen == false)
            {
                CraftingButton.Focus();

                // Refreshes the craft button's style on open, since items may have been added
                // while the journal was closed.
                if (CheckForRequirements() == true)
                {
                    // notCraftableButton is only a style class. Clicks still reach
                    // CraftAxeButtonPressed, which checks the requirements again.
                    CraftAxeButton.EnableInClassList("notCraftableButton", false);
                }
                else
                {
                    CraftAxeButton.EnableInClassList("notCraftableButton", true);
                }
            }

            // SwitchCurrentActionMap makes UI the active map, so Gameplay actions stop until the
            // journal closes.
            playerInput.SwitchCurrentActionMap("UI");
            journalOpen = true;
        }
        
        // Close the inventory
        else
        {
            theJournalInventory.style.display = DisplayStyle.None;
            playerInput.SwitchCurrentActionMap("Gameplay");
            journalOpen = false;
        }
    }

    /// <summary>
    /// Only logs. Nothing leaves itemsInInventory or the grid.
    /// </summary>
    void DropItem(InputAction.CallbackContext ctx)
    {
        Debug.Log("You have dropped an item");
    }

    void DropItemPressed()
    {

    }

    public void AddItemToInventory(ItemDefinition newItem)
    {
        bool itemWasAdded = false;

        // Places the item's icon in the first empty grid slot and adds it to the inventory
        foreach (var child in inventoryGrid.Children())
        {
            // A slot counts as empty when its inline backgroundImage equals a null texture. With
            // slots one and two filled, for example, the icon goes to slot three.
            if (child.style.backgroundImage == (Texture2D)null)
            {
                child.style.backgroundImage = new StyleBackground(newItem.InvGridIcon);

                itemsInInventory.Add(newItem);
                itemWasAdded = true;
                // The break stops the loop after one slot, so each call fills at most one.
                break;
            }
        }

        // When every slot has an image, neither the grid nor itemsInInventory changes.
        if (itemWasAdded == false)
        {
            Debug.Log("Not enough room in inventory. Item was not added.");
        }
    }

    /// <summary>
    /// Counts each requirement once when an item with its FriendlyName is held, so extra copies do
    /// not count; exactly 3 matches are needed, e.g. three requirements each held.
    /// </summary>
    public bool CheckForRequirements()
    {
        int counter = 0;
        foreach (var reqitem in axeRequirements)
        {
            foreach (var currentitem in itemsInInventory)
            {
                if (reqitem.FriendlyName == currentitem.FriendlyName)
                {
                    counter++;
                    break;
                }
            }
        }

        // Holding two of the requirements, for example, gives counter 2 and a result of false. The
        // result is also kept in axeRequirementsFilled.
        if (counter == 3)
        {
            axeRequirementsFilled = true;
        }
        
        else
        {
            axeRequirementsFilled = false;
        }

        return axeRequirementsFilled;
    }

    void CraftAxeButtonPressed()
    {
        // Checks again at click time, because the button stays clickable when styled as not
        // craftable. On success it appends possibleItems[0] to the list but places no icon in the
        // grid.
        if (CheckForRequirements() == true)
        {
            itemsInInventory.Add(possibleItems[0]);
        }
    }

    void CycleTabs(InputAction.CallbackContext ctx)
    {
        // Going from inventory to crafting refreshes the craft button's style. Going back from
        // crafting to inventory does not.
        if (inventoryPageOpen == true)
        {
            inventoryPageOpen = false;

            inventoryPage.style.display = DisplayStyle.None;
            craftingPage.style.display = DisplayStyle.Flex;

            CraftingButton.Focus();

            if (CheckForRequirements() == true)
            {
                CraftAxeButton.EnableInClassList("notCraftableButton", false);
            }
            else
            {
                CraftAxeButton.EnableInClassList("notCraftableButton", true);
            }
        }

        else if (inventoryPageOpen == false)
        {
            inventoryPageOpen = true;
            InventoryButton.Focus();

            inventoryPage.style.display = DisplayStyle.Flex;
            craftingPage.style.display = DisplayStyle.None;            
        }
    }

    /// <summary>
    /// Does nothing when the inventory tab is already shown.
    /// </summary>
    void InventoryButtonPressed()
    {
        if (inventoryPageOpen == false)
        {
            inventoryPageOpen = true;
            inventoryPage.style.display = DisplayStyle.Flex;
            craftingPage.style.display = DisplayStyle.None;
            InventoryButton.Focus();
        }
    }

    /// <summary>
    /// Performs the same switch as CycleTabs from inventory to crafting, but does nothing when
    /// crafting is already shown.
    /// </summary>
    void CraftingButtonPressed()
    {
        if (inventoryPageOpen == true)
        {
            inventoryPageOpen = false;

            inventoryPage.style.display = DisplayStyle.None;
            craftingPage.style.display = DisplayStyle.Flex;

            CraftingButton.Focus();

            if (CheckForRequirements() == true)
            {
                CraftAxeButton.EnableInClassList("notCraftableButton", false);
            }
            else
            {
                CraftAxeButton.EnableInClassList("notCraftableButton", true);
            }
        }
    }

    void Update()
    {
        if (previousControlScheme != playerInput.currentControlScheme)
        {
            OnControlsChanged(playerInput);
        }

        previousControlScheme = playerInput.currentControlScheme;

        // Workaround for double-click bug with UIToolkit and multiple inputs
        // Only works by focusing, unfocusing, and re-focusing the element
        if (playerInput.currentControlScheme == mouseScheme && eventSystem.isFocused)
        {
            InventoryButton.Focus();
            InventoryButton.Blur();
        }

        
        // With the gamepad scheme and nothing focused in the event system, focus returns to
        // InventoryButton on every frame.
        if (playerInput.currentControlScheme == gamepadScheme && !eventSystem.isFocused)
        {
            InventoryButton.Focus();
        }
    }

    /// <summary>
    /// Update calls this only when the scheme changed. Schemes other than these two leave focus as
    /// it is.
    /// </summary>
    void OnControlsChanged(PlayerInput playerInput)
    {
        if (playerInput.currentControlScheme == mouseScheme && previousControlScheme != mouseScheme)
        {
            previousControlScheme = mouseScheme;
            InventoryButton.Focus();
            InventoryButton.Blur();
        }
        else if (playerInput.currentControlScheme == gamepadScheme && previousControlScheme != gamepadScheme)
        {
            previousControlScheme = gamepadScheme;
            InventoryButton.Focus();
        }
    }

}
