/*
 * Keeps one persistent loader that answers scene-change events by unloading the old scene and
 * additively loading the new one. On each scene load, it makes the recorded target scene active
 * once that scene is loaded.
 */
using UnityEngine.SceneManagement;
using UnityEngine;

public class SceneLoaderManager : MonoBehaviour
{
    private static SceneLoaderManager instance;
    /// <summary>
    /// Default target, used by ActivateScene until a scene change sets another.
    /// </summary>
    string newScene = "NewElizabethtown";


    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else if (instance != this)
        {
            // Only this component is destroyed, not its object.
            Destroy(this);
        }

        GameEvents.SceneChange += SceneChange;
        SceneManager.sceneLoaded += ActivateScene;
    }

    void SceneChange(string nS, string oldScene)
    {
        Debug.Log("I should only be running once");
        newScene = nS;

        SceneManager.UnloadSceneAsync(oldScene);

        // Additive loading leaves other loaded scenes, such as the inventory scene, in place. The
        // load finishes on a later frame, when sceneLoaded calls ActivateScene.
        SceneManager.LoadScene(newScene, LoadSceneMode.Additive);

    }

    /// <summary>
    /// Runs for every scene load, including the inventory scene, and activates newScene by name
    /// whenever it is loaded.
    /// </summary>
    void ActivateScene(Scene scene, LoadSceneMode mode)
    {
        Debug.Log("THE FUCKING ACTIVE SCENE SHOULD BE GODDAMN: " + newScene);
        Scene sceneToActivate = SceneManager.GetSceneByName(newScene);
        if (sceneToActivate.isLoaded)
        {
            SceneManager.SetActiveScene(sceneToActivate);
        }
    }

    private void OnDisable()
    {
        GameEvents.SceneChange -= SceneChange;
        SceneManager.sceneLoaded -= ActivateScene;
    }

    private void OnDestroy()
    {
        GameEvents.SceneChange -= SceneChange;
        SceneManager.sceneLoaded -= ActivateScene;
    }
}
