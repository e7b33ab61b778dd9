/*
 * Keeps one persistent instance across loads, destroying later copies, and on each Awake
 * additively loads the scene named Inventory Scene if it is not already loaded.
 */
using UnityEngine.SceneManagement;
using UnityEngine;

public class InitializeInventoryScene : MonoBehaviour
{
    private static InitializeInventoryScene instance;

    private void Awake()
    {
        if(instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else if(instance!= this)
        {
            Destroy(gameObject);
        }

        if (!SceneManager.GetSceneByName("Inventory Scene").isLoaded)
        {
            SceneManager.LoadScene("Inventory Scene", LoadSceneMode.Additive);
        }

 
        
    }

    
}
