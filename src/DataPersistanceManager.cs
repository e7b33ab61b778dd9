using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Holds the GameData of the current game, reads and writes it through FileDataHandler and hands it to
/// every IDataPersistance object. Lives across scene loads.
/// </summary>
public class DataPersistanceManager : MonoBehaviour
{
    [Header("File Storage Config")]
    [SerializeField] private string fileName = "data.game";

    private GameData gameData;
    private FileDataHandler dataHandler;

    public static DataPersistanceManager instance { get; private set; }

    private void Awake()
    {
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;
        DontDestroyOnLoad(gameObject);
        dataHandler = new FileDataHandler(Application.persistentDataPath, fileName);
    }

    private void Start()
    {
        LoadGame();
    }

    public void NewGame()
    {
        gameData = new GameData();
    }

    public void LoadGame()
    {
        gameData = dataHandler.Load();

        // With no save there is nothing to hand out; a new game has to be started first.
        if (gameData == null)
        {
            Debug.Log("No data was found. A new game needs to be started.");
            return;
        }

        foreach (IDataPersistance dataPersistanceObj in FindAllDataPersistanceObjects())
        {
            dataPersistanceObj.LoadData(gameData);
        }
    }

    public void SaveGame()
    {
        if (gameData == null)
        {
            Debug.Log("No data was found. A new game needs to be started before data can be saved.");
            return;
        }

        foreach (IDataPersistance dataPersistanceObj in FindAllDataPersistanceObjects())
        {
            dataPersistanceObj.SaveData(gameData);
        }

        dataHandler.Save(gameData);
    }

    public GameData getGameData()
    {
        return gameData;
    }

    public bool CheckForGameData()
    {
        return dataHandler.Load() != null;
    }

    private List<IDataPersistance> FindAllDataPersistanceObjects()
    {
        return FindObjectsOfType<MonoBehaviour>().OfType<IDataPersistance>().ToList();
    }
}
