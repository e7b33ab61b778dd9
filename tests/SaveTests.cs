/*
 * Checks the save path through DataPersistanceManager and FileDataHandler, the main menu's new,
 * continue, credits and quit flows, the older OLD_MainMenusManager, and scene changes that record
 * their destination. Each test points Application.persistentDataPath at a fresh folder. Scenes are
 * filled by StandIn.SceneContent callbacks registered under the scene's name, and saved state is
 * read back straight from the file with a new FileDataHandler. PlayerInformation's static death
 * count is set directly to see what save and load carry.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UIElements;
using Xunit;

public class SaveTests
{
    /// <summary>
    /// Every manager and handler in these tests uses this one file name inside the current test's
    /// folder.
    /// </summary>
    const string SaveFile = "test.game";

    /// <summary>
    /// Each call gives the test a new folder under the temp path, named by a new GUID, so files
    /// from other tests or earlier runs are not found.
    /// </summary>
    static void FreshSaveFolder()
    {
        StandIn.Reset();
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString());
    }

    static string SavePath => Path.Combine(Application.persistentDataPath, SaveFile);

    static DataPersistanceManager Manager()
    {
        var go = Host.Make("DataPersistanceManager");
        var dpm = Host.Add<DataPersistanceManager>(go, ("fileName", SaveFile));
        go.SetActive(true);
        return dpm;
    }

    /// <summary>
    /// Reads the file directly instead of through the manager, so assertions see exactly what
    /// reached the disk.
    /// </summary>
    static GameData SavedData() => new FileDataHandler(Application.persistentDataPath, SaveFile).Load();

    [Fact]
    public void SaveWritesDeathsAndLastSceneAndLoadHandsThemBack()
    {
        FreshSaveFolder();
        var dpm = Manager();
        var info = Host.Make("Player");
        info.AddComponent<PlayerInformation>();
        info.SetActive(true);
        StandIn.Step();
        // Before NewGame or a load, the manager holds no game data.
        Assert.Null(dpm.getGameData());

        dpm.NewGame();
        dpm.getGameData().hasItemsBools["axe"] = true;
        dpm.getGameData().playerPos = new Vector3(1, 2, 3);
        PlayerInformation.numPlayerDeaths = 4;
        dpm.SaveGame();
        // The check matches raw text, so it relies on the JSON writer putting a space after the
        // colon.
        Assert.Contains("\"deathCount\": 4", File.ReadAllText(SavePath));

        // Zeroing the static count first shows that the 4 read afterwards came from the file on
        // load.
        PlayerInformation.numPlayerDeaths = 0;
        dpm.LoadGame();
        Assert.Equal(4, PlayerInformation.Deaths);
        var loaded = dpm.getGameData();
        Assert.True(loaded.hasItemsBools["axe"]);
        Assert.Equal(new Vector3(1, 2, 3), loaded.playerPos);
    }

    [Fact]
    public void WithoutAUsableSaveNothingLoadsAndNothingIsWritten()
    {
        FreshSaveFolder();
        var dpm = Manager();
        Host.Make("Player").AddComponent<PlayerInformation>().gameObject.SetActive(true);
        PlayerInformation.numPlayerDeaths = 7;
        StandIn.Step();
        // With no file there is no game data, the death count keeps its value, and SaveGame writes
        // no file.
        Assert.False(dpm.CheckForGameData());
        Assert.Null(dpm.getGameData());
        Assert.Equal(7, PlayerInformation.Deaths);
        dpm.SaveGame();
        Assert.False(File.Exists(SavePath));

        // A malformed file counts as no save: CheckForGameData is false, and LoadGame leaves both
        // the data and the deaths as they were.
        Directory.CreateDirectory(Application.persistentDataPath);
        File.WriteAllText(SavePath, "{ not json");
        Assert.False(dpm.CheckForGameData());
        dpm.LoadGame();
        Assert.Null(dpm.getGameData());
        Assert.Equal(7, PlayerInformation.Deaths);
    }

    /// <summary>
    /// Holds the parts of the menu scene that tests reach after it loads. cancel is created once,
    /// so the same action outlives menu reloads, and levelLoads counts loads of Level1.
    /// </summary>
    class Menu
    {
        public MainMenuUIController controller;
        public PlayerInput input;
        public EventSystem events;
        public InputActionReference cancel = Host.Action("Cancel");
        public int levelLoads;
    }

    static Menu MainMenu()
    {
        var menu = new Menu();
        // Build index 0 is MainMenu, 1 is Level1 and 2 is Cabin. The menu callback rebuilds a
        // DataPersistanceManager, an EventSystem with PlayerInput, and the controller every time
        // the scene loads.
        StandIn.BuildScenes.AddRange(new[] { "Assets/Scenes/MainMenu.unity", "Assets/Scenes/Level1.unity", "Assets/Scenes/Cabin.unity" });
        StandIn.SceneContent["MainMenu"] = () =>
        {
            Manager();
            var system = Host.Make("EventSystem");
            menu.events = system.AddComponent<EventSystem>();
            menu.input = system.AddComponent<PlayerInput>();
            system.SetActive(true);
            var ui = Host.Make("MainMenu");
            Host.View(ui, "MainMenu.uxml");
            menu.controller = Host.Add<MainMenuUIController>(ui, ("eventSystem", menu.events), ("CancelInputReference", menu.cancel));
            ui.SetActive(true);
        };
        StandIn.SceneContent["Level1"] = () => menu.levelLoads++;
        // Loading index 0 and stepping once lets the controller set itself up before the test
        // reads it.
        SceneManager.LoadScene(0);
        StandIn.Step();
        return menu;
    }

    [Fact]
    public void NewGameWithoutASaveHidesContinueStartsFreshAndLoadsBuildIndexOne()
    {
        FreshSaveFolder();
        var menu = MainMenu();
        // Without a save, startGameButton is hidden and focus starts on New Game.
        Assert.Equal(DisplayStyle.None, menu.controller.startGameButton.style.display);
        Assert.Equal(menu.controller.newGameButton, menu.controller.currentTopFocusable);

        // New Game loads build index 1, unloads the menu, runs Level1's callback exactly once and
        // writes Level1 as the last scene. The manager instance is still reachable after the menu
        // scene is gone.
        menu.controller.newGameButton.Click();
        Assert.Equal("Level1", SceneManager.GetActiveScene().name);
        Assert.Equal(1, menu.levelLoads);
        Assert.False(SceneManager.GetSceneByName("MainMenu").isLoaded);
        Assert.Equal("Level1", SavedData().lastSceneLoaded);
        Assert.NotNull(DataPersistanceManager.instance);
    }

    [Fact]
    public void WithASaveContinueLoadsTheLastSceneAndNewGameAsksBeforeOverwriting()
    {
        FreshSaveFolder();
        // A save naming Cabin with 3 deaths exists before the menu loads, so startGameButton is
        // shown.
        new FileDataHandler(Application.persistentDataPath, SaveFile).Save(new GameData { lastSceneLoaded = "Cabin", deathCount = 3 });
        var menu = MainMenu();
        var c = menu.controller;
        Assert.Equal(DisplayStyle.Flex, c.startGameButton.style.display);

        // With a save, New Game opens the overwrite warning instead of starting. After 0.1 seconds
        // focus sits on overwriteDeny, and denying restores the main container without leaving the
        // menu.
        c.newGameButton.Click();
        Assert.Equal(DisplayStyle.Flex, c.warningContainer.style.display);
        Assert.Equal(DisplayStyle.None, c.mainMenuContainer.style.display);
        StandIn.Run(0.1f);
        Assert.Equal(c.overwriteDeny, c.currentTopFocusable);
        c.overwriteDeny.Click();
        Assert.Equal(DisplayStyle.None, c.warningContainer.style.display);
        Assert.Equal(DisplayStyle.Flex, c.mainMenuContainer.style.display);
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);

        // startGameButton loads the saved last scene and keeps the saved 3 deaths.
        c.startGameButton.Click();
        Assert.Equal("Cabin", SceneManager.GetActiveScene().name);
        Assert.Equal(3, SavedData().deathCount);

        // Reloading the menu replaces menu.controller through the callback. Confirming the
        // overwrite then starts from fresh data, so the file holds 0 deaths and Level1.
        SceneManager.LoadScene(0);
        StandIn.Step();
        menu.controller.newGameButton.Click();
        menu.controller.overwriteConfirm.Click();
        Assert.Equal("Level1", SceneManager.GetActiveScene().name);
        Assert.Equal(0, SavedData().deathCount);
        Assert.Equal("Level1", SavedData().lastSceneLoaded);
    }

    [Fact]
    public void CreditsRollAndEndOnTheTopTransitionOrOnCancel()
    {
        FreshSaveFolder();
        var menu = MainMenu();
        var c = menu.controller;
        // The Gamepad scheme is set before the 2.1 second wait, after which the main container no
        // longer carries pop-animation-hide.
        menu.input.currentControlScheme = "Gamepad";
        StandIn.Run(2.1f);
        Assert.False(c.mainMenuContainer.ClassListContains("pop-animation-hide"));
        // Each loop pass ends the credits roll a different way. In the first, an opacity
        // transition-end leaves the roll running and only a top transition-end stops it; in the
        // second, cancel is pressed.
        foreach (var endRoll in new Action[]
        {
            () =>
            {
                var other = new TransitionEndEvent();
                other.stylePropertyNames.Add("opacity");
                c.creditsContainer.SendEvent(other);
                Assert.True(c.creditsContainer.ClassListContains("containerScrolledDown"));
                var top = new TransitionEndEvent();
                top.stylePropertyNames.Add("top");
                c.creditsContainer.SendEvent(top);
            },
            () => menu.cancel.action.Press(),
        })
        {
            c.creditsButton.Click();
            Assert.True(c.creditsContainer.ClassListContains("containerScrolledDown"));
            Assert.True(c.mainMenuContainer.ClassListContains("pop-animation-hide"));
            Assert.False(c.creditsContainer.ClassListContains("pop-animation-hide"));
            // While the credits roll, a New Game click leaves the scene on MainMenu.
            c.newGameButton.Click();
            Assert.Equal(DisplayStyle.None, c.startGameButton.style.display);
            Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);

            // Once the roll ends and 4.1 seconds pass, the classes are back as before and focus
            // returns to the credits button.
            endRoll();
            StandIn.Run(4.1f);
            Assert.False(c.creditsContainer.ClassListContains("containerScrolledDown"));
            Assert.False(c.mainMenuContainer.ClassListContains("pop-animation-hide"));
            Assert.True(c.creditsContainer.ClassListContains("pop-animation-hide"));
            Assert.Equal(c.creditsButton, c.creditsButton.focusController.focusedElement);
            // Cancel is released so the next pass starts with it up; in the first pass it was
            // never pressed.
            menu.cancel.action.Release();
        }

        c.quitButton.Click();
        Assert.True(StandIn.QuitRequested);
    }

    [Fact]
    public void MenuFocusFollowsTheControlScheme()
    {
        FreshSaveFolder();
        var menu = MainMenu();
        var focus = menu.controller.newGameButton.focusController;
        StandIn.Step();
        // With the default scheme, nothing in the menu has focus.
        Assert.Null(focus.focusedElement);
        // Switching to Gamepad while the EventSystem is unfocused puts focus on the current top
        // focusable. Returning to Keyboard with it focused clears focus again.
        menu.input.currentControlScheme = "Gamepad";
        menu.events.isFocused = false;
        StandIn.Step();
        Assert.Equal(menu.controller.currentTopFocusable, focus.focusedElement);
        menu.input.currentControlScheme = "Keyboard";
        menu.events.isFocused = true;
        StandIn.Step();
        Assert.Null(focus.focusedElement);
    }

    [Fact]
    public void OldMenuStartsLoadsAndSavesThroughTheManager()
    {
        FreshSaveFolder();
        var dpm = Manager();
        var go = Host.Make("Menus");
        go.AddComponent<PlayerInformation>();
        var old = go.AddComponent<OLD_MainMenusManager>();
        go.SetActive(true);
        // The old menu works through the DataPersistanceManager made above. New game gives 0
        // deaths, and saving 5 then loading after zeroing brings back 5.
        old.onNewGameClicked();
        Assert.Equal(0, dpm.getGameData().deathCount);
        PlayerInformation.numPlayerDeaths = 5;
        old.onSaveGameClicked();
        PlayerInformation.numPlayerDeaths = 0;
        old.onLoadGameClicked();
        Assert.Equal(5, PlayerInformation.Deaths);
    }

    [Fact]
    public void ChangeSceneSwapsScenesAdditivelyAndTheSceneTransferUsedOfTwoSavesItsDestination()
    {
        FreshSaveFolder();
        // Town has a gate at the origin that changes to Forest. Forest has two SceneTransferObj
        // doors, CaveDoor at the origin and RiverDoor 50 units along x.
        StandIn.BuildScenes.AddRange(new[] { "Assets/Scenes/Town.unity", "Assets/Scenes/Forest.unity", "Assets/Scenes/Cave.unity" });
        var interact = Host.Action("Interact");
        StandIn.SceneContent["Town"] = () =>
        {
            var gate = Host.Make("Gate", new Vector3(0, 1, 0));
            Host.Box(gate, new Vector3(3, 2, 3), trigger: true);
            gate.AddComponent<CheckPlayerNear>();
            Host.Add<ChangeScene>(gate, ("sceneName", "Forest"), ("thisSceneName", "Town"), ("interactInput", interact));
            gate.SetActive(true);
        };
        StandIn.SceneContent["Forest"] = () =>
        {
            foreach (var (name, x, destination) in new[] { ("CaveDoor", 0, "Cave"), ("RiverDoor", 50, "River") })
            {
                var door = Host.Make(name, new Vector3(x, 1, 0));
                Host.Box(door, new Vector3(3, 2, 3), trigger: true);
                Host.Add<SceneTransferObj>(door, ("destinationScene", destination), ("InteractInput", interact));
                door.SetActive(true);
            }
        };
        var loader = Host.Make("SceneLoader");
        loader.AddComponent<SceneLoaderManager>();
        loader.SetActive(true);
        var dpm = Manager();
        var player = Host.Make("Player", new Vector3(0, 1, 20), "Player");
        player.AddComponent<CharacterController>();
        player.SetActive(true);
        // DontDestroyOnLoad keeps the player alive across the scene swaps.
        UnityEngine.Object.DontDestroyOnLoad(player);
        SceneManager.LoadScene("Town");
        StandIn.Step();

        // Interacting from z 20 is outside the gate's box, so Town stays loaded.
        interact.action.Press();
        interact.action.Release();
        StandIn.Step();
        Assert.True(SceneManager.GetSceneByName("Town").isLoaded);
        // At the gate, interact unloads Town and leaves Forest as the active scene.
        player.transform.position = new Vector3(0, 1, 0);
        StandIn.Step();
        interact.action.Press();
        interact.action.Release();
        StandIn.Step();
        Assert.False(SceneManager.GetSceneByName("Town").isLoaded);
        Assert.Equal("Forest", SceneManager.GetActiveScene().name);

        // NewGame gives the manager data to save. The player steps out to z 20 and back to the
        // origin, where CaveDoor now stands, before interacting.
        dpm.NewGame();
        player.transform.position = new Vector3(0, 1, 20);
        StandIn.Step();
        player.transform.position = new Vector3(0, 1, 0);
        StandIn.Step();
        // Only CaveDoor is in range, so Cave is both saved as lastSceneLoaded and made active, and
        // RiverDoor's River is never used.
        interact.action.Press();
        Assert.Equal("Cave", SavedData().lastSceneLoaded);
        Assert.Equal("Cave", SceneManager.GetActiveScene().name);
    }
}
