/*
 * Pushes this object's inventory UI references into the components on the object tagged Player,
 * once at Start and again on every SceneAwoken event. This points the player's HUD, gamepad cursor
 * and quest-item handler at this screen.
 */
using UnityEngine;

public class InitializeInventoryObject : MonoBehaviour
{
    [SerializeField] private CharacterScreen characterScreen;
    [SerializeField] private RectTransform cursorTransform;
    [SerializeField] private Canvas canvas;
    [SerializeField] private RectTransform canvasRectTransform;
    [SerializeField] private Inventory inventory;
    void Start()
    {
        NewSceneLoaded();
        GameEvents.SceneAwoken += NewSceneLoaded;
    }

    void NewSceneLoaded()
    {
        // Each line looks the player up again; FindWithTag returns null when no object carries the
        // tag, and the named components must exist on it.
        GameObject.FindWithTag("Player").GetComponent<MainHUD>().characterScreen = characterScreen;
        GameObject.FindWithTag("Player").GetComponent<GamepadCursor>().cursorTransform = cursorTransform;
        GameObject.FindWithTag("Player").GetComponent<GamepadCursor>().canvas = canvas;
        GameObject.FindWithTag("Player").GetComponent<GamepadCursor>().canvasRectTransform = canvasRectTransform;
        GameObject.FindWithTag("Player").GetComponent<GamepadCursor>().characterScreen = characterScreen;
        GameObject.FindWithTag("Player").GetComponent<AddQuestItemToInventory>().characterScreen = characterScreen;
        GameObject.FindWithTag("Player").GetComponent<AddQuestItemToInventory>().inventory = inventory;
        
    }

    private void OnDisable()
    {
        GameEvents.SceneAwoken -= NewSceneLoaded;
    }
}
