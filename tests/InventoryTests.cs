/*
 * Exercises the journal inventory UI, the inventory scene loader, quest-item pickup and
 * ActionVisual through xUnit facts. Build wires an InventoryManager to a Player object holding
 * PlayerInput and EventSystem. The open action goes in a Gameplay map, and close, drop and both
 * cycle actions go in a UI map. Build then activates the journal and runs StandIn.Step once,
 * before any assertion. Every fact starts with StandIn.Reset, directly or through Build, and reads
 * results from the manager's pages, grid, item list and focus controller.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UIElements;
using Xunit;

public class InventoryTests
{
    /// <summary>
    /// Holds what a fact needs after Build: the manager, the player's input and event system, the
    /// three actions the facts press, and the journal's UI root.
    /// </summary>
    class Journal
    {
        public InventoryManager manager;
        public PlayerInput input;
        public EventSystem events;
        public InputActionReference open, close, cycle;
        public VisualElement root;
        /// <summary>
        /// True only when the inline display style of the element named TheJournal is Flex; the
        /// first fact expects it false right after Build.
        /// </summary>
        public bool Shown => root.Q<VisualElement>("TheJournal").style.display == DisplayStyle.Flex;
    }

    /// <summary>
    /// Gives each item its own sprite over an 8x8 texture named after it, so grid assertions
    /// compare icons by reference.
    /// </summary>
    static ItemDefinition Item(string name)
    {
        var item = ScriptableObject.CreateInstance<ItemDefinition>();
        item.FriendlyName = name;
        item.InvGridIcon = Sprite.Create(new Texture2D(8, 8) { name = name });
        return item;
    }

    /// <summary>
    /// Null requirements become an empty list, and a null axe leaves possibleItems holding one null
    /// entry; the page fact still expects the axe button marked not craftable in that case.
    /// </summary>
    static Journal Build(ItemDefinition[] requirements = null, ItemDefinition axe = null)
    {
        StandIn.Reset();
        var j = new Journal();
        // Open lives in Gameplay and the rest in UI, so the facts can check that opening switches
        // the current map to UI and closing switches it back.
        var gameplay = new InputActionMap("Gameplay");
        var ui = new InputActionMap("UI");
        j.open = InputActionReference.Create(gameplay.AddAction("OpenJournal"));
        j.close = InputActionReference.Create(ui.AddAction("CloseJournal"));
        j.cycle = InputActionReference.Create(ui.AddAction("CycleTabs"));
        var player = Host.Make("Player", tag: "Player");
        j.input = player.AddComponent<PlayerInput>();
        j.input.actionMaps.AddRange(new[] { gameplay, ui });
        j.events = player.AddComponent<EventSystem>();
        player.SetActive(true);
        var journal = Host.Make("Journal");
        j.root = Host.View(journal, "Journal.uxml").rootVisualElement;
        // Fields are set by their serialized names, so renaming a field in InventoryManager breaks
        // this setup; the drop and cycle-left actions get no handle because no fact presses them.
        j.manager = Host.Add<InventoryManager>(journal, ("OpenInventoryReference", j.open), ("CloseInventoryReference", j.close),
            ("DropItemReference", InputActionReference.Create(ui.AddAction("Drop"))), ("CycleTabsReference", j.cycle),
            ("CycleTabsLeftReference", InputActionReference.Create(ui.AddAction("CycleTabsLeft"))), ("eventSystem", j.events),
            ("axeRequirements", (requirements ?? new ItemDefinition[0]).ToList()), ("possibleItems", new[] { axe }.ToList()));
        journal.SetActive(true);
        // One step lets the manager finish its start-up before the caller reads Shown or presses
        // anything.
        StandIn.Step();
        return j;
    }

    [Fact]
    public void OpenAndCloseToggleTheJournalAndTheActionMap()
    {
        var j = Build();
        Assert.False(j.Shown);
        j.open.action.Press();
        Assert.True(j.Shown);
        Assert.Equal("UI", j.input.currentActionMap.name);
        // Opening must also put focus on the inventory tab button.
        Assert.Equal(j.manager.InventoryButton, j.root.focusController.focusedElement);
        // Releasing and pressing open again while shown leaves the journal shown, so open never
        // hides it; only close does.
        j.open.action.Release();
        j.open.action.Press();
        Assert.True(j.Shown);
        j.close.action.Press();
        Assert.False(j.Shown);
        Assert.Equal("Gameplay", j.input.currentActionMap.name);
    }

    [Fact]
    public void PageButtonsAndCycleFlipThePagesAndMarkTheAxeNotCraftable()
    {
        var j = Build();
        j.open.action.Press();
        j.manager.CraftingButton.Click();
        Assert.Equal(DisplayStyle.None, j.manager.inventoryPage.style.display);
        Assert.Equal(DisplayStyle.Flex, j.manager.craftingPage.style.display);
        // With an empty requirement list the axe button still carries notCraftableButton once the
        // crafting page is shown.
        Assert.True(j.manager.CraftAxeButton.ClassListContains("notCraftableButton"));
        j.manager.InventoryButton.Click();
        Assert.Equal(DisplayStyle.Flex, j.manager.inventoryPage.style.display);
        // Cycling from inventory shows crafting and focuses its tab; a release and second press
        // hide crafting again, so the two tabs wrap around.
        j.cycle.action.Press();
        Assert.Equal(DisplayStyle.Flex, j.manager.craftingPage.style.display);
        Assert.Equal(j.manager.CraftingButton, j.root.focusController.focusedElement);
        j.cycle.action.Release();
        j.cycle.action.Press();
        Assert.Equal(DisplayStyle.None, j.manager.craftingPage.style.display);
    }

    [Fact]
    public void ItemsFillTheFirstEmptySlotUntilTheGridIsFull()
    {
        var j = Build();
        // Seven items against a grid the facts expect to hold six; the seventh add must change
        // nothing.
        var items = Enumerable.Range(0, 7).Select(i => Item("Item" + i)).ToArray();
        j.manager.AddItemToInventory(items[0]);
        j.manager.AddItemToInventory(items[1]);
        var slots = j.manager.inventoryGrid.Children().ToList();
        Assert.Equal(items[0].InvGridIcon, slots[0].style.backgroundImage.sprite);
        Assert.Equal(items[1].InvGridIcon, slots[1].style.backgroundImage.sprite);
        // An empty slot has no background image; the cast picks the comparison against a null
        // texture.
        Assert.True(slots[2].style.backgroundImage == (Texture2D)null);

        foreach (var item in items.Skip(2)) j.manager.AddItemToInventory(item);
        // Take(6) checks both the six-item cap and that the list keeps the order of adds.
        Assert.Equal(items.Take(6), j.manager.itemsInInventory);
        Assert.Equal(items[5].InvGridIcon, slots[5].style.backgroundImage.sprite);
    }

    [Fact]
    public void AxeIsCraftableOnlyWithAllItsThreeRequirements()
    {
        var stick = Item("Stick");
        var stone = Item("Stone");
        var rope = Item("Rope");
        var axe = Item("Axe");
        var j = Build(new[] { stick, stone, rope }, axe);
        j.manager.AddItemToInventory(stick);
        j.manager.AddItemToInventory(stone);
        // A second Stick is added in place of rope; the check still fails, so an extra copy of one
        // requirement does not count toward another.
        j.manager.AddItemToInventory(Item("Stick"));
        Assert.False(j.manager.CheckForRequirements());
        // Clicking craft while requirements are unmet must not add the axe.
        j.manager.CraftAxeButton.Click();
        Assert.DoesNotContain(axe, j.manager.itemsInInventory);

        // This Rope is a new object, not the one in the requirement list, yet the check passes, so
        // matching does not need the very same object.
        j.manager.AddItemToInventory(Item("Rope"));
        Assert.True(j.manager.CheckForRequirements());
        // Opening the journal and showing the crafting page makes the button's class reflect the
        // now-met requirements.
        j.open.action.Press();
        j.manager.CraftingButton.Click();
        Assert.False(j.manager.CraftAxeButton.ClassListContains("notCraftableButton"));
        j.manager.CraftAxeButton.Click();
        Assert.Contains(axe, j.manager.itemsInInventory);
    }

    [Fact]
    public void FocusFollowsTheControlScheme()
    {
        var j = Build();
        j.open.action.Press();
        // With Gamepad, the event system unfocused and nothing focused, one step must focus the
        // inventory button again; switching to Keyboard with the event system focused must clear
        // focus.
        j.input.currentControlScheme = "Gamepad";
        j.events.isFocused = false;
        j.root.focusController.focusedElement?.Blur();
        StandIn.Step();
        Assert.Equal(j.manager.InventoryButton, j.root.focusController.focusedElement);
        j.input.currentControlScheme = "Keyboard";
        j.events.isFocused = true;
        StandIn.Step();
        Assert.Null(j.root.focusController.focusedElement);
    }

    /// <summary>
    /// Builds a tagged player carrying the components the inventory scene wires;
    /// AddQuestItemToInventory receives the PlayerInput so it can switch maps.
    /// </summary>
    static GameObject Player()
    {
        var player = Host.Make("Player", tag: "Player");
        var input = player.AddComponent<PlayerInput>();
        // Both maps must exist by name for the UI map switch the pickup fact checks.
        input.actionMaps.AddRange(new[] { new InputActionMap("Gameplay"), new InputActionMap("UI") });
        player.AddComponent<MainHUD>();
        player.AddComponent<GamepadCursor>();
        Host.Add<AddQuestItemToInventory>(player, ("playerInput", input));
        player.SetActive(true);
        return player;
    }

    [Fact]
    public void InventorySceneLoadsOnceAndWiresThePlayerAtStartAndOnEachSceneAwoken()
    {
        StandIn.Reset();
        int loads = 0;
        CharacterScreen screen = null;
        // Defines what loading Inventory Scene creates: a CharacterScreen and an
        // InitializeInventoryObject holding that screen, a canvas, a cursor transform and an
        // Inventory; loads counts how often it runs.
        StandIn.SceneContent["Inventory Scene"] = () =>
        {
            loads++;
            var screenObject = Host.Make("CharacterScreen");
            screen = screenObject.AddComponent<CharacterScreen>();
            var canvas = Host.Make("Canvas", tag: "Untagged");
            var wiring = Host.Make("InventoryObject");
            Host.Add<InitializeInventoryObject>(wiring, ("characterScreen", screen), ("canvas", canvas.AddComponent<Canvas>()),
                ("cursorTransform", new GameObject("Cursor", typeof(RectTransform)).transform), ("inventory", wiring.AddComponent<Inventory>()));
            canvas.SetActive(true);
            wiring.SetActive(true);
        };
        var first = Player();
        // Three loaders are activated one step apart, yet the scene must load once and only one
        // loader may remain.
        for (int i = 0; i < 3; i++) { var go = Host.Make("Loader" + i); go.AddComponent<InitializeInventoryScene>(); go.SetActive(true); StandIn.Step(); }
        Assert.Equal(1, loads);
        Assert.True(SceneManager.GetSceneByName("Inventory Scene").isLoaded);
        Assert.Single(Object.FindObjectsOfType<InitializeInventoryScene>());

        // One more step lets the wiring reach the player before its references are checked.
        StandIn.Step();
        Assert.Equal(screen, first.GetComponent<MainHUD>().characterScreen);
        Assert.Equal(screen, first.GetComponent<GamepadCursor>().characterScreen);
        Assert.NotNull(first.GetComponent<GamepadCursor>().cursorTransform);
        Assert.Equal(screen, first.GetComponent<AddQuestItemToInventory>().characterScreen);
        Assert.NotNull(first.GetComponent<AddQuestItemToInventory>().inventory);

        // A second player, made after the first is destroyed, is wired only once an AwakeNotifier
        // is activated.
        Object.Destroy(first);
        var second = Player();
        Host.Make("Notifier").AddComponent<AwakeNotifier>().gameObject.SetActive(true);
        StandIn.Step();
        Assert.Equal(screen, second.GetComponent<MainHUD>().characterScreen);
        Assert.Equal(screen, second.GetComponent<AddQuestItemToInventory>().characterScreen);
    }

    [Fact]
    public void CollectedItemOpensTheCharacterScreenAndSwitchesToTheUiMap()
    {
        StandIn.Reset();
        var player = Player();
        var screenObject = Host.Make("CharacterScreen");
        var screen = screenObject.AddComponent<CharacterScreen>();
        player.GetComponent<AddQuestItemToInventory>().characterScreen = screen;
        // Collecting any item through GameEvents must activate the screen object and switch the
        // player to the UI map.
        GameEvents.CollectItem("Key", 1);
        Assert.True(screenObject.activeSelf);
        Assert.Equal("UI", player.GetComponent<PlayerInput>().currentActionMap.name);
    }

    [Fact]
    public void ActionVisualHoldsItsIconAndLabelAndStartsHidden()
    {
        var icon = ScriptableObject.CreateInstance<ActionIconDefinition>();
        icon.Icon = Sprite.Create(new Texture2D(4, 4));
        // Passing true as the last argument adds reverseFlexRow, and the visual starts hidden.
        var visual = new ActionVisual(icon, Host.Action("Jump"), "Jump", true);
        Assert.Equal(icon.Icon.texture, visual.Q<VisualElement>("ActionIcon").style.backgroundImage.texture);
        Assert.Equal("Jump", visual.Q<Label>("ActionDescription").text);
        Assert.True(visual.ClassListContains("reverseFlexRow"));
        Assert.Equal(Visibility.Hidden, visual.style.visibility);
    }
}
