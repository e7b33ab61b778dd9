/*
 * Runs a UI Toolkit main menu. It wires the menu buttons and shows the start button only when the
 * DataPersistanceManager reports saved data. It starts or continues a game by saving and then
 * loading a scene asynchronously. A new game over existing data first swaps the menu for an
 * overwrite warning, whose buttons are hooked only while it shows. Credits play and reverse by
 * flipping USS classes, and a TransitionEndEvent or the cancel action ends the roll.
 * ToggleMainMenuButtons flips between subscribing and unsubscribing the buttons, so its calls must
 * come in pairs. As an IDataPersistance, the class keeps the last loaded scene name in GameData.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UIElements;

public class MainMenuUIController : MonoBehaviour, IDataPersistance
{
    public Button startGameButton;
    public Button newGameButton;
    public Button chaptersButton;
    public Button optionsButton;
    public Button creditsButton;
    public Button quitButton;
    public Button overwriteDeny;
    public Button overwriteConfirm;
    /// <summary>
    /// Used for focus handling in Update and OnControlsChanged. It must be set before the first
    /// Update, which Start does when a menu child can take focus.
    /// </summary>
    public VisualElement currentTopFocusable;
    public InputActionReference CancelInputReference;
    public VisualElement mainMenuContainer;
    public VisualElement creditsContainer;
    public VisualElement warningContainer;


    /// <summary>
    /// Class names used with ToggleInClassList. Each toggle adds the class when it is absent and
    /// removes it when present, so one call serves both show and hide.
    /// </summary>
    const string POP_UP_ANIMATION = "pop-animation-hide";
    const string CONTAINER_SCROLL = "containerScrolledDown";
    const string RESET_ANIM = "resetTransitionInstantly";

    [SerializeField]
    [Tooltip("The scene you want to load into after clicking start or new game. You will need to replace _lastSceneLoaded with this in the code to use this test item")]
    string _sceneToLoad = "check tooltip";
    /// <summary>
    /// Filled by LoadData and written by SaveData. The scene transitions set it before saving.
    /// </summary>
    string _lastSceneLoaded;

    /// <summary>
    /// Found by name in OnEnable. Start and NewGameButtonPressed read its DataPersistanceManager
    /// component, while other calls use the static instance.
    /// </summary>
    [HideInInspector]
    public GameObject dpm;

    PlayerInput playerInput;

    string previousControlScheme = "";
    const string gamepadScheme = "Gamepad";
    const string mouseScheme = "Keyboard";

    [SerializeField]
    [Tooltip("Reference to the current event system")]
    EventSystem eventSystem;


    /// <summary>
    /// Each field holds only the coroutine started most recently. Reassigning a field does not stop
    /// the earlier coroutine.
    /// </summary>
    System.Collections.IEnumerator coroutine;
    System.Collections.IEnumerator coroutine2;
    System.Collections.IEnumerator coroutine3;

    bool creditsRolling = false;
    /// <summary>
    /// Sets the direction of ToggleMainMenuButtons. It starts false, so the call in Start
    /// subscribes.
    /// </summary>
    bool buttonsEnabled = false;

    void OnEnable()
    {
        dpm = GameObject.Find("DataPersistanceManager");

        // PlayerInput is taken from the event system's GameObject, so that object must carry one.
        playerInput = eventSystem.GetComponent<PlayerInput>();

        VisualElement root = GetComponent<UIDocument>().rootVisualElement;

        startGameButton = root.Q<Button>("StartGameButton");
        newGameButton = root.Q<Button>("NewGameButton");
        chaptersButton = root.Q<Button>("ChaptersButton");
        optionsButton = root.Q<Button>("OptionsButton");
        creditsButton = root.Q<Button>("CreditsButton");
        quitButton = root.Q<Button>("QuitButton");
        overwriteDeny = root.Q<Button>("OverwriteDeny");
        overwriteConfirm = root.Q<Button>("OverwriteConfirm");

        mainMenuContainer = root.Q<VisualElement>("MainMenuContainer");
        creditsContainer = root.Q<VisualElement>("CreditsContainer");
        warningContainer = root.Q<VisualElement>("popUpWarning");
    }

    void Start()
    {
        // This first call subscribes the buttons, and the call in OnDisable removes them.
        ToggleMainMenuButtons();

        // Registered once. CreditsRollComplete filters the transitions it receives.
        creditsContainer.RegisterCallback<TransitionEndEvent>(CreditsRollComplete);

        if (dpm.GetComponent<DataPersistanceManager>().CheckForGameData() == false)
        {
            Debug.Log("No data was found. Hiding start game button.");
            startGameButton.style.display = DisplayStyle.None;
        }

        else
        {
            Debug.Log("Save file found. Showing start game button.");
            Debug.Log(startGameButton.style.display);
            if (startGameButton.style.display != DisplayStyle.Flex)
            {
                startGameButton.style.display = DisplayStyle.Flex;
            }
        }

        // On each UI display show, store the first button in an element and give it focus
        coroutine = FadeToggleUI(2f, mainMenuContainer, POP_UP_ANIMATION, null, false);
        // The menu's pop class flips after 2 seconds, while focus below is given at once, before
        // that delay ends.
        StartCoroutine(coroutine);

        var firstChild = mainMenuContainer.Children();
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
        ToggleMainMenuButtons();
    }

    /// <summary>
    /// The flag, not the caller, picks the direction. Every press handler that unhooks the buttons
    /// needs a later call that re-hooks them, as in OverwriteDenyButtonPressed and
    /// CreditsRollCanceled.
    /// </summary>
    void ToggleMainMenuButtons()
    {
        if (buttonsEnabled == true)
        {
            startGameButton.clicked -= StartGameButtonPressed;
            newGameButton.clicked -= NewGameButtonPressed;
            chaptersButton.clicked -= ChaptersButtonPressed;
            optionsButton.clicked -= OptionsButtonPressed;
            creditsButton.clicked -= CreditsButtonPressed;
            quitButton.clicked -= QuitButtonPressed;

            buttonsEnabled = false;
        }

        else 
        {
            startGameButton.clicked += StartGameButtonPressed;
            newGameButton.clicked += NewGameButtonPressed;
            chaptersButton.clicked += ChaptersButtonPressed;
            optionsButton.clicked += OptionsButtonPressed;
            creditsButton.clicked += CreditsButtonPressed;
            quitButton.clicked += QuitButtonPressed;

            buttonsEnabled = true;
        }
    }

    // Waits a designated amount of time before throwing a coroutine to animate a UI panel
    System.Collections.IEnumerator FadeToggleUI(float waitTime, VisualElement container, string animation, VisualElement lastFocusable, bool resetAnim)
    {
        yield return new WaitForSeconds(waitTime);
        // With resetAnim set, RESET_ANIM is added before the animation class flips, and the tail
        // below removes it.
        if (resetAnim == true)
        {
            container.ToggleInClassList(RESET_ANIM);
        }

        // lastFocusable is focused right after the flip. A null value skips focusing.
        if (lastFocusable == null)
        {
            container.ToggleInClassList(animation);
        }

        else
        {
            container.ToggleInClassList(animation);
            lastFocusable.Focus();
        }

        if (resetAnim == true)
        {
            // a frame later, so the change above is styled with the reset class on
            yield return null;
            container.ToggleInClassList(RESET_ANIM);
        }
    }

    /// <summary>
    /// Sets currentTopFocusable as well as focusing it, so Update's per-frame focus handling
    /// follows the newly shown panel.
    /// </summary>
    System.Collections.IEnumerator WaitThenReassignFocus(float waitTime, Button newTopButton)
    {
        // Wait a sec and then assign focus to the new container
        yield return new WaitForSeconds(waitTime);
        currentTopFocusable = newTopButton;
        currentTopFocusable.Focus();
    }

    void Update()
    {
        if (previousControlScheme != playerInput.currentControlScheme)
        {
            OnControlsChanged(playerInput);
        }

        previousControlScheme = playerInput.currentControlScheme;

        // Keyboard scheme: focusing and then blurring clears the event system's focus, as in the
        // inventory's workaround. This needs currentTopFocusable to be non-null.
        if (playerInput.currentControlScheme == mouseScheme && eventSystem.isFocused)
        {
            currentTopFocusable.Focus();
            currentTopFocusable.Blur();
        }

        if (playerInput.currentControlScheme == gamepadScheme && !eventSystem.isFocused)
        {
            currentTopFocusable.Focus();
        }
    }

    void OnControlsChanged(PlayerInput playerInput)
    {
        if (playerInput.currentControlScheme == mouseScheme && previousControlScheme != mouseScheme)
        {
            previousControlScheme = mouseScheme;
            currentTopFocusable.Focus();
            currentTopFocusable.Blur();
        }
        else if (playerInput.currentControlScheme == gamepadScheme && previousControlScheme != gamepadScheme)
        {
            previousControlScheme = gamepadScheme;
            currentTopFocusable.Focus();
        }
    }

    // Button Behaviors
    void StartGameButtonPressed()
    {
        ToggleMainMenuButtons();
        // _lastSceneLoaded comes from LoadData, and passing it through stores the same name again
        // before saving.
        TransitionToSceneByString(_lastSceneLoaded);
    }

    void NewGameButtonPressed()
    {
        ToggleMainMenuButtons();

        // With saved data, the choice waits on the warning. Without it, a new game starts and
        // build index 1 loads at once.
        if (dpm.GetComponent<DataPersistanceManager>().CheckForGameData() == true)
        {
            Debug.Log("Overwrite Warning");
            mainMenuContainer.style.display = DisplayStyle.None;

            warningContainer.style.display = DisplayStyle.Flex;
            overwriteDeny.clicked += OverwriteDenyButtonPressed;
            overwriteConfirm.clicked += OverwriteConfirmButtonPressed;

            // Focus moves to the deny button after 0.01 seconds and also becomes
            // currentTopFocusable.
            coroutine = WaitThenReassignFocus(0.01f, overwriteDeny);
            StartCoroutine(coroutine);
        }
        
        else
        {
            DataPersistanceManager.instance.NewGame();
            TransitionToSceneByIndex(1);
        }

    }

    void OverwriteDenyButtonPressed()
    {
        // Both warning hooks are removed here and in the confirm handler, so they exist only while
        // the warning shows.
        overwriteDeny.clicked -= OverwriteDenyButtonPressed;
        overwriteConfirm.clicked -= OverwriteConfirmButtonPressed;

        warningContainer.style.display = DisplayStyle.None;
        mainMenuContainer.style.display = DisplayStyle.Flex;
        
        coroutine = WaitThenReassignFocus(0.01f, newGameButton);
        StartCoroutine(coroutine);

        // Re-subscribes the menu buttons that NewGameButtonPressed unhooked.
        ToggleMainMenuButtons();
    }

    void OverwriteConfirmButtonPressed()
    {   
        overwriteDeny.clicked -= OverwriteDenyButtonPressed;
        overwriteConfirm.clicked -= OverwriteConfirmButtonPressed;

        DataPersistanceManager.instance.NewGame();
        TransitionToSceneByIndex(1);
    }

    void TransitionToSceneByString(string sceneToLoad)
    {
        // Set before SaveGame, so a SaveData call made during that save writes the scene being
        // entered.
        _lastSceneLoaded = sceneToLoad;
        DataPersistanceManager.instance.SaveGame();
        SceneManager.LoadSceneAsync(sceneToLoad);
    }

    void TransitionToSceneByIndex(int sceneIndex)
    {
        _lastSceneLoaded = NameOfSceneByBuildIndex(sceneIndex);
        DataPersistanceManager.instance.SaveGame();
        SceneManager.LoadSceneAsync(sceneIndex);
    }

    /// <summary>
    /// Strips the folder and extension from the build path. For example,
    /// "Assets/Scenes/Forest.unity" gives slash 13, name "Forest.unity" and dot 6, so the result is
    /// "Forest". A name without a dot gives dot -1, and the slice throws.
    /// </summary>
    static string NameOfSceneByBuildIndex(int buildIndex)
    {
        var path = SceneUtility.GetScenePathByBuildIndex(buildIndex);
        var slash = path.LastIndexOf('/');
        var name = path[(slash + 1)..];
        var dot = name.LastIndexOf('.');

        return name[..dot];
    }

    void QuitButtonPressed()
    {
        Application.Quit();
    }

    void ChaptersButtonPressed()
    {
    }

    void OptionsButtonPressed()
    {
    }

    /// <summary>
    /// Hooks the cancel action only for the roll and flips both containers' pop classes and the
    /// credits scroll class. It then unhooks the menu buttons until CreditsRollCanceled re-adds
    /// them.
    /// </summary>
    void CreditsButtonPressed()
    {
        CancelInputReference.action.performed += OnCancelButtonHold;

        mainMenuContainer.ToggleInClassList(POP_UP_ANIMATION);
        creditsContainer.ToggleInClassList(POP_UP_ANIMATION);
        creditsContainer.ToggleInClassList(CONTAINER_SCROLL);

        Debug.Log("credits rolling");
        creditsRolling = true;
        ToggleMainMenuButtons();
    }

    void CreditsRollComplete(TransitionEndEvent evt)
    {
        // TransitionEndEvent fires for transitions of any property on the container. Only those
        // that include top end the roll.
        if (!evt.stylePropertyNames.Contains("top"))
        {
            return;
        }

        // creditsRolling is already false after a cancel, so top transitions that end later do
        // nothing.
        if (creditsRolling == true)
        {
            CreditsRollCanceled();
        }
    }

    /// <summary>
    /// Serves both a finished roll and a cancel. It stages three flips: the credits pop class at
    /// 1.5 s and the scroll class at 4 s, both wrapped in RESET_ANIM, and the menu pop class at 3 s
    /// with focus back on the credits button.
    /// </summary>
    void CreditsRollCanceled()
    {
        coroutine = FadeToggleUI(3f, mainMenuContainer, POP_UP_ANIMATION, creditsButton, false);
        StartCoroutine(coroutine);

        coroutine2 = FadeToggleUI(1.5f, creditsContainer, POP_UP_ANIMATION, null, true);
        StartCoroutine(coroutine2);

        coroutine3 = FadeToggleUI(4f, creditsContainer, CONTAINER_SCROLL, null, true);
        StartCoroutine(coroutine3);

        Debug.Log("credits roll complete");
        creditsRolling = false;

        // The menu buttons are hooked again right away, while the menu's pop class flips back only
        // after 3 seconds.
        ToggleMainMenuButtons();

        // Pairs with the subscription in CreditsButtonPressed.
        CancelInputReference.action.performed -= OnCancelButtonHold;
    }

    void OnCancelButtonHold(InputAction.CallbackContext ctx)
    {
        // Runs CreditsRollCanceled only while the roll is still marked as running.
        if (creditsRolling == true)
        {
            CreditsRollCanceled();
        }
    }

    public void LoadData(GameData data)
    {
        // Restores the scene name that StartGameButtonPressed loads.
        _lastSceneLoaded = data.lastSceneLoaded;
    }

    public void SaveData(GameData data)
    {
        data.lastSceneLoaded = _lastSceneLoaded;
    }
}
