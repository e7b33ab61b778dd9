/*
 * Forwards new, load and save clicks to the DataPersistanceManager singleton, and in Awake records
 * whether getGameData returned any data.
 */
using UnityEngine;

public class OLD_MainMenusManager : MonoBehaviour
{
    bool saveFileExists = false;

    private void Awake()
    {
        // If any data exists, allow user to select continue game
        if (DataPersistanceManager.instance.getGameData() != null)
        {
            saveFileExists = true;
        }
    }

    public void onNewGameClicked()
    {
        DataPersistanceManager.instance.NewGame();
    }

    public void onLoadGameClicked()
    {
        DataPersistanceManager.instance.LoadGame();
    }

    public void onSaveGameClicked()
    {
        DataPersistanceManager.instance.SaveGame();
    }
}
