using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Events;
using UnityEngine.Playables;
using UnityEngine.SceneManagement;

//SceneTransferObj Info:
// - Simply creates a script you can drag into the scene
// - attach a box collider. When the player is within it and presses interact, it takes them to the specified scene string
public class SceneTransferObj : MonoBehaviour, IDataPersistance
{
    [Header("Strings for changing scenes. OriginScene is just used as a note to tell yourself what this connects to")]
    [SerializeField] protected string originScene;
    [SerializeField] protected string destinationScene;

    private string currentScene;

    [SerializeField] public Canvas _commandsPromptCanvas;

    protected bool _playerNear;

    public InputActionReference InteractInput;

    //--------------------------------------------

    protected void OnEnable()
    {
        // Subscribed per enable so a disabled transfer object ignores the interact press.
        InteractInput.action.performed += OnInteractPressed;
    }

    private void OnDisable()
    {
        InteractInput.action.performed -= OnInteractPressed;
    }

    private void OnInteractPressed(InputAction.CallbackContext _ctx)
    {
        if (_playerNear)
        {
            TransitionToSceneByString(destinationScene);
        }
    }

    /// <summary>
    /// currentScene is set to the destination before saving, so a save records the scene being
    /// entered.
    /// </summary>
    private void TransitionToSceneByString(string sceneToLoad)
    {
        currentScene = destinationScene;
        DataPersistanceManager.instance.SaveGame();
        // Single mode load replaces every open scene, unlike the additive SceneLoaderManager path.
        SceneManager.LoadSceneAsync(sceneToLoad);
    }
    //--------------------------------------------------------------

    private void OnTriggerEnter(Collider other)
    {
        if (other.tag == "Player")
        {
            Debug.Log("Player is near interactable.");
            if (_commandsPromptCanvas != null)
            {
                _commandsPromptCanvas.enabled = true;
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
            }
            _playerNear = false;
        }
    }

        /// <summary>
    /// Data Persistance
    /// </summary>

    public void LoadData(GameData data)
    {
    }

    public void SaveData(GameData data)
    {
        // A door that was not used leaves the saved scene alone.
        if (currentScene != null)
        {
            data.lastSceneLoaded = currentScene;
        }
    }
}
