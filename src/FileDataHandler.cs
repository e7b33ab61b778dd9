/*
 * Reads and writes a single GameData object as JSON, at the path built from the directory and file
 * name given to the constructor. Load returns null when the file is absent or cannot be read or
 * parsed, so callers must handle that case. Save creates the directory if needed and replaces the
 * whole file. Both methods log exceptions instead of throwing them.
 */
using System.IO;
using UnityEngine;
using System.Linq;

public class FileDataHandler
{
    private string dataDirPath = "";
    private string dataFileName = "";

    public FileDataHandler(string dataDirPath, string dataFileName)
    {
        this.dataDirPath = dataDirPath;
        this.dataFileName = dataFileName;
    }

    public GameData Load()
    {
        string fullPath = Path.Combine(dataDirPath, dataFileName);
        GameData loadedData = null;
        if(File.Exists(fullPath))
        {
            try
            {
                //load from serialized data
                string dataToLoad = "";
                using (FileStream stream = new FileStream(fullPath, FileMode.Open))
                {
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        dataToLoad = reader.ReadToEnd();
                    }
                }
                // An exception from reading or parsing lands in the catch below and leaves
                // loadedData null.
                loadedData = JsonUtility.FromJson<GameData>(dataToLoad);
                
            }
            catch(System.Exception e)
            {
                Debug.LogError("Error occured when trying to load data from file: " + fullPath + "\n" + e);
            }
        }
        return loadedData;
    }

    public void Save(GameData data)
    {
        string fullPath = Path.Combine(dataDirPath, dataFileName);
        try
        {
            // Directory.CreateDirectory does nothing when the folder already exists.
            Directory.CreateDirectory(Path.GetDirectoryName(fullPath));
            //serialize to json
            string dataToStore = JsonUtility.ToJson(data, true);

            // FileMode.Create truncates an existing file, so the previous save is overwritten, not
            // appended to.
            using (FileStream stream = new FileStream(fullPath, FileMode.Create))
            {
                using (StreamWriter writer = new StreamWriter(stream))
                {
                    writer.Write(dataToStore);
                }
            }
        }
        catch (System.Exception e)
        {
            Debug.LogError("Error occured when trying to save data to file: " + fullPath + "\n" + e);
        }
    }
}
