/*
 * Each frame, while the CheckPlayerNear component on the same object reports the player near, a
 * press of the interact action raises a scene change from thisSceneName to sceneName through
 * GameEvents.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class ChangeScene : MonoBehaviour
{
    CheckPlayerNear checkPlayerNear;
    public string sceneName;
    public string thisSceneName;
    public InputActionReference interactInput;

    private void Awake()
    {
        checkPlayerNear = gameObject.GetComponent<CheckPlayerNear>();
    }

    // Update is called once per frame
    void Update()
    {
        if (checkPlayerNear.playerNear)
        {
            if (interactInput.action.WasPerformedThisFrame())
            {
                GameEvents.ChangeScene(sceneName, thisSceneName);
                Debug.Log("I should also be running once");
            }
            
        }
    }
}
